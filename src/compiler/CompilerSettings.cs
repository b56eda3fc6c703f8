/*
 * Defines the inputs of one compile: the sources, a task that yields the backend builder, the
 * analyzers, option flags and the output sink, plus settable libraries, project and symbol format.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AX.IoAbstraction;
using AX.Library;
using AX.ST.Semantic;
using AX.Target.Builder.Itf;
using AX.Text;
using AX.Text.Analyzer;

namespace AX.ST.Compiler
{
	[Flags]
	public enum CompilerFlags
	{
		None = 0,
		UseOnlyOneCore = 1,
		WarnOutputNotAssigned = 2,
	}

	public enum SymbolInfoFormat
	{
		Json,
	}

	/// <summary>What one compile reads, checks and writes.</summary>
	public sealed record CompilerSettings(
		IReadOnlyList<SourceText> Sources,
		Task<IBuilder> BackendTask,
		ICollection<IAnalyzer> Analyzers,
		CompilerFlags Flags,
		FeatureFlags FeatureFlags,
		IOutput Output,
		SemanticOptions SemanticOptions)
	{
		/// <summary>
		/// Not a positional parameter, so it stays null until a caller sets it; Project does the
		/// same.
		/// </summary>
		public DefaultLibraryProvider Libraries { get; set; }

		public Project Project { get; set; }

		public SymbolInfoFormat SymbolInfoFormat { get; set; }
	}
}
