// Stand-in for the AX ST compiler core: the semantic checks on the declarations of all sources.
using System;
using System.Collections.Generic;
using System.Linq;
using AX.ST.Compiler;
using AX.ST.Compiler.Core.SemData;
using AX.Text;
using AX.Text.Diagnostics;

namespace AX.ST.Semantic.SemAnalyzer
{
	internal static class SemanticChecks
	{
		private static readonly string[] ElementaryTypes =
		(
			"BOOL BYTE WORD DWORD LWORD SINT INT DINT LINT USINT UINT UDINT ULINT REAL LREAL TIME LTIME DATE TOD " +
			"TIME_OF_DAY DT DATE_AND_TIME STRING WSTRING CHAR WCHAR TON TOF TP R_TRIG F_TRIG CTU CTD CTUD SR RS"
		).Split(' ');

		public static IEnumerable<Diagnostic> Check(
			IReadOnlyList<Pou> pous,
			IEnumerable<string> libraryPouNames,
			CompilerFlags flags,
			SemanticOptions options)
		{
			var knownTypes = new HashSet<string>(ElementaryTypes.Concat(libraryPouNames).Concat(pous.Select(p => p.Name)), StringComparer.OrdinalIgnoreCase);
			var diagnostics = DeclaredTwice("POU", pous.Select(p => (p.Name, p.Location))).ToList();
			foreach (var pou in pous)
			{
				diagnostics.AddRange(DeclaredTwice("variable", pou.Variables.Select(v => (v.Name, v.Location))));
				diagnostics.AddRange(pou.Variables
					.Where(v => !knownTypes.Contains(v.Type))
					.Select(v => new Diagnostic(DiagnosticSeverity.Error, $"unknown type '{v.Type}' of variable '{v.Name}'", v.Location)));
				if (pou.ReturnType != null && !knownTypes.Contains(pou.ReturnType))
				{
					diagnostics.Add(new Diagnostic(DiagnosticSeverity.Error, $"unknown return type '{pou.ReturnType}' of FUNCTION {pou.Name}", pou.Location));
				}

				if (flags.HasFlag(CompilerFlags.WarnOutputNotAssigned))
				{
					diagnostics.AddRange(pou.Variables
						.Where(v => v.Section == "VAR_OUTPUT" && !pou.AssignedNames.Contains(v.Name))
						.Select(v => new Diagnostic(DiagnosticSeverity.Warning, $"output '{v.Name}' is never assigned", v.Location)));
					if (pou.ReturnType != null && !pou.AssignedNames.Contains(pou.Name))
					{
						diagnostics.Add(new Diagnostic(DiagnosticSeverity.Warning, $"return value of FUNCTION {pou.Name} is never assigned", pou.Location));
					}
				}

				if (options.HasFlag(SemanticOptions.ReportHints))
				{
					diagnostics.AddRange(pou.Variables
						.Where(v => !pou.UsedNames.Contains(v.Name))
						.Select(v => new Diagnostic(DiagnosticSeverity.Hidden, $"variable '{v.Name}' is never used", v.Location)));
				}
			}

			return diagnostics;
		}

		private static IEnumerable<Diagnostic> DeclaredTwice(string what, IEnumerable<(string name, SourceLocation location)> declarations)
		{
			var first = new Dictionary<string, SourceLocation>(StringComparer.OrdinalIgnoreCase);
			foreach (var (name, location) in declarations.Where(d => d.name != null))
			{
				if (!first.TryAdd(name, location))
				{
					yield return new Diagnostic(DiagnosticSeverity.Error, $"{what} '{name}' is declared twice", location,
						new DiagnosticRelatedInformation(first[name], $"first declaration of '{name}'"));
				}
			}
		}
	}
}
