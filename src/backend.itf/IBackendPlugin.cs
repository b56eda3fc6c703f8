using System;
using AX.Target.Builder.Itf;
using AX.Text.Analyzer;

namespace AX.ST.Compiler.BackendPlugin.Itf
{
	/// <summary>A backend plugin: it registers its targets and analyzers on the context.</summary>
	public interface IBackendPlugin
	{
		void Initialize(IStCompilerPluginContext context);
	}

	public interface IStCompilerPluginContext
	{
		void RegisterTargetBuilder(string targetId, Func<CreateTargetBuilderParams, IBuilder> createBuilder);

		void RegisterAnalyzer(IAnalyzer analyzer);
	}
}
