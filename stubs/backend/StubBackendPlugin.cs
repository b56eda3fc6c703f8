// Stand-in for the maker's target backend plugins: registers the targets plc and host, whose builder writes a plain
// image of the POUs it is handed, and an analyzer that reports each TODO in a comment.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AX.ST.Compiler.BackendPlugin.Itf;
using AX.ST.Compiler.Core.SemData;
using AX.Target.Builder.Itf;
using AX.Text;
using AX.Text.Analyzer;
using AX.Text.Diagnostics;

namespace Stub.CLI.BackendPlugin
{
	public sealed class StubBackendPlugin : IBackendPlugin
	{
		public void Initialize(IStCompilerPluginContext context)
		{
			foreach (var target in new[] { "plc", "host" })
			{
				context.RegisterTargetBuilder(target, parameters => new ImageBuilder(target, parameters));
			}

			context.RegisterAnalyzer(new TodoAnalyzer());
		}
	}

	internal sealed class ImageBuilder : IBuilder
	{
		private readonly string target;
		private readonly CreateTargetBuilderParams parameters;

		public ImageBuilder(string target, CreateTargetBuilderParams parameters)
		{
			this.target = target;
			this.parameters = parameters;
		}

		public void Build(IReadOnlyList<Pou> pous)
		{
			var image = new StringBuilder(parameters.IsLibrary ? "lib" : "app").AppendLine();
			foreach (var pou in pous)
			{
				var variables = string.Join(", ", pou.Variables.Select(v => $"{v.Name} : {v.Type}"));
				image.AppendLine($"{pou.Kind} {pou.Name}({variables}){(pou.ReturnType == null ? "" : " : " + pou.ReturnType)}");
			}

			foreach (var library in parameters.Libraries)
			{
				image.AppendLine($"library {library.Name} {Convert.ToHexString(library.Checksum)}");
			}

			parameters.Output.Write($"{target}/image.txt", image.ToString());
		}
	}

	internal sealed class TodoAnalyzer : IAnalyzer
	{
		private static readonly Regex Comment = new Regex(@"\(\*[\s\S]*?\*\)|//[^\n]*");

		public IEnumerable<Diagnostic> Analyze(SourceText source) =>
			Comment.Matches(source.Text)
				.SelectMany(comment => Regex.Matches(comment.Value, "TODO").Select(todo => comment.Index + todo.Index))
				.Select(start => new Diagnostic(DiagnosticSeverity.Information, "open TODO", new SourceLocation(source, start)));
	}
}
