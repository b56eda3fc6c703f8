// Stand-in for the AX ST compiler core: parses the sources in parallel, checks them, hands the POUs to the
// target builder and writes the symbol information.
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using AX.ST.Compiler.Core.IoChannel;
using AX.ST.Compiler.Core.SemData;
using AX.ST.Semantic.SemAnalyzer;
using AX.Text;
using AX.Text.Diagnostics;
using Microsoft.Extensions.Logging;

namespace AX.ST.Compiler
{
	public static class STCompiler
	{
		public static CompileContextOutput Compile(ILogger logger, IDiagLogger diagLogger, CompilerSettings settings)
		{
			var stopwatch = Stopwatch.StartNew();
			var cores = settings.Flags.HasFlag(CompilerFlags.UseOnlyOneCore) ? 1 : Environment.ProcessorCount;
			var parsed = settings.Sources.AsParallel().AsOrdered().WithDegreeOfParallelism(cores).Select(Parser.Parse).ToList();
			logger.LogDebug($"parsed {parsed.Count} source(s) on {cores} core(s)");

			var pous = parsed.SelectMany(p => p.pous).ToList();
			var libraryPouNames = settings.Libraries.GetTargetLibraries()
				.SelectMany(l => JsonSerializer.Deserialize<SymbolInfo>(l.ReadEntry(SymbolInfo.EntryName)).Pous)
				.Select(p => p.Name);
			var diagnostics = parsed.SelectMany(p => p.diagnostics)
				.Concat(SemanticChecks.Check(pous, libraryPouNames, settings.Flags, settings.SemanticOptions))
				.Concat(settings.Sources.SelectMany(s => settings.Analyzers.SelectMany(a => a.Analyze(s))))
				.OrderBy(d => (d.Location as SourceLocation)?.SourceText.Filename, StringComparer.Ordinal)
				.ThenBy(d => (d.Location as SourceLocation)?.Start)
				.ToList();
			diagnostics.ForEach(diagLogger.Log);

			var errors = diagnostics.Count(d => d.Severity == DiagnosticSeverity.Error);
			if (errors == 0)
			{
				settings.BackendTask.GetAwaiter().GetResult().Build(pous);

				// Json is the only symbol info format
				var project = settings.Project;
				var kind = project.OutputType == OutputType.Library ? "lib" : "app";
				settings.Output.Write(SymbolInfo.EntryName, JsonSerializer.Serialize(new SymbolInfo(project.Name, project.Version.ToString(), kind, pous)));
			}

			var lines = settings.Sources.Sum(s => s.GetLinePosition(s.Text.AsSpan().TrimEnd().Length).Line + 1);
			var warnings = diagnostics.Count(d => d.Severity == DiagnosticSeverity.Warning);
			return new CompileContextOutput(errors,
				new CompileStatistics(settings.Sources.Count, lines, pous.Count, errors, warnings, cores, stopwatch.ElapsedMilliseconds));
		}
	}
}
