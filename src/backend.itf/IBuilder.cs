using System.Collections.Generic;
using AX.IoAbstraction;
using AX.Library;
using AX.ST.Compiler.Core.SemData;
using McMaster.Extensions.CommandLineUtils;

namespace AX.Target.Builder.Itf
{
	/// <summary>The target backend to which the compiler hands the compiled POUs.</summary>
	public interface IBuilder
	{
		void Build(IReadOnlyList<Pou> pous);
	}

	public sealed record CreateTargetBuilderParams(
		IReadOnlyCollection<CommandOption> Options,
		IOutput Output,
		IReadOnlyList<ZipLibrary> Libraries,
		bool IsLibrary);
}
