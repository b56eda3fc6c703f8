using System.Collections.Generic;
using AX.Text.Diagnostics;

namespace AX.Text.Analyzer
{
	/// <summary>Checks a source text; the compiler calls it, a plugin implements it.</summary>
	public interface IAnalyzer
	{
		IEnumerable<Diagnostic> Analyze(SourceText source);
	}
}
