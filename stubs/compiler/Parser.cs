// Stand-in for the AX ST compiler core: reads the POUs and their var sections of one source; a body is only
// scanned for the identifiers that it uses and assigns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AX.ST.Compiler.Core.SemData;
using AX.Text;
using AX.Text.Diagnostics;

namespace AX.ST.Compiler
{
	internal sealed class Parser
	{
		private static readonly Regex TokenPattern = new Regex(
			@"\(\*[\s\S]*?\*\)|//[^\n]*|(?<token>'[^']*'|""[^""]*""|[A-Za-z_]\w*(?:#[\w.:]+)?|\d[\w#.]*|:=|\S)",
			RegexOptions.Compiled);

		private static readonly string[] PouKinds = { "PROGRAM", "FUNCTION_BLOCK", "FUNCTION" };
		private static readonly string[] VarSections = { "VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_TEMP" };

		private readonly SourceText source;
		private readonly List<Match> tokens;
		private readonly List<string> upperCaseTokens;
		private int pos;

		private Parser(SourceText source)
		{
			this.source = source;
			tokens = TokenPattern.Matches(source.Text).Where(m => m.Groups["token"].Success).ToList();
			upperCaseTokens = tokens.Select(t => t.Value.ToUpperInvariant()).ToList();
		}

		private List<Pou> Pous { get; } = new List<Pou>();

		private List<Diagnostic> Diagnostics { get; } = new List<Diagnostic>();

		public static (List<Pou> pous, List<Diagnostic> diagnostics) Parse(SourceText source)
		{
			var parser = new Parser(source);
			while (parser.pos < parser.tokens.Count)
			{
				var token = parser.tokens[parser.pos++];
				if (PouKinds.Contains(token.Value.ToUpperInvariant()))
				{
					parser.ParsePou(token);
					continue;
				}

				parser.Error(token, $"unexpected '{token.Value}': only a PROGRAM, FUNCTION_BLOCK or FUNCTION may stand at top level");
				while (parser.pos < parser.tokens.Count && !PouKinds.Contains(parser.Peek()))
				{
					parser.pos++;
				}
			}

			return (parser.Pous, parser.Diagnostics);
		}

		private void ParsePou(Match keyword)
		{
			var kind = keyword.Value.ToUpperInvariant();
			var end = "END_" + kind;
			var name = IsIdentifier(Peek()) ? tokens[pos++].Value : null;
			string returnType = null;
			if (name == null)
			{
				Error(keyword, $"{kind} needs a name");
			}
			else if (kind == "FUNCTION" && Accept(":") && IsIdentifier(Peek()))
			{
				returnType = tokens[pos++].Value;
				if (Accept("["))
				{
					SkipUntil("]");
					Accept("]");
				}
			}
			else if (kind == "FUNCTION")
			{
				Error(keyword, $"FUNCTION {name} needs a return type");
			}

			var variables = new List<Variable>();
			while (VarSections.Contains(Peek()))
			{
				ParseVarSection(tokens[pos++].Value.ToUpperInvariant(), variables);
			}

			var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var assigned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			for (; pos < tokens.Count && Peek() != end && !PouKinds.Contains(Peek()); pos++)
			{
				if (IsIdentifier(Peek()))
				{
					used.Add(tokens[pos].Value);
					if (pos + 1 < tokens.Count && tokens[pos + 1].Value == ":=")
					{
						assigned.Add(tokens[pos].Value);
					}
				}
			}

			if (!Accept(end))
			{
				Error(keyword, $"{kind} {name} has no {end}");
			}

			Pous.Add(new Pou(kind, name, returnType, variables)
			{
				Location = Location(keyword), UsedNames = used, AssignedNames = assigned,
			});
		}

		private void ParseVarSection(string section, List<Variable> variables)
		{
			while (Peek() == "CONSTANT" || Peek() == "RETAIN")
			{
				pos++;
			}

			while (pos < tokens.Count && !Peek().StartsWith("END_", StringComparison.Ordinal))
			{
				var start = pos;
				if (!ParseDeclaration(section, variables))
				{
					Error(tokens[Math.Min(pos, tokens.Count - 1)], $"malformed declaration in {section}");
					pos = Math.Max(pos, start + 1);
					SkipUntil(";");
					Accept(";");
				}
			}

			if (!Accept("END_VAR"))
			{
				Error(tokens[pos - 1], $"{section} has no END_VAR");
			}
		}

		private bool ParseDeclaration(string section, List<Variable> variables)
		{
			var names = new List<Match>();
			do
			{
				if (!IsIdentifier(Peek()))
				{
					return false;
				}

				names.Add(tokens[pos++]);
			}
			while (Accept(","));

			if (!Accept(":"))
			{
				return false;
			}

			var typeStart = pos;
			SkipUntil(";", ":=", ":");
			var type = tokens.Skip(typeStart).Take(pos - typeStart).LastOrDefault(t => IsIdentifier(t.Value));
			if (type == null || (Accept(":=") && !SkipUntil(";", ":")) || !Accept(";"))
			{
				return false;
			}

			variables.AddRange(names.Select(n => new Variable(n.Value, section, type.Value) { Location = Location(n) }));
			return true;
		}

		/// <summary>Moves to the next of the given tokens, or to an END_ keyword; false: nothing stands before it.</summary>
		private bool SkipUntil(params string[] stops)
		{
			var start = pos;
			while (pos < tokens.Count && !stops.Contains(tokens[pos].Value) && !Peek().StartsWith("END_", StringComparison.Ordinal))
			{
				pos++;
			}

			return pos > start;
		}

		private bool Accept(string token)
		{
			if (Peek() != token)
			{
				return false;
			}

			pos++;
			return true;
		}

		private string Peek() => pos < tokens.Count ? upperCaseTokens[pos] : string.Empty;

		private static bool IsIdentifier(string token) =>
			token.Length > 0 && (char.IsLetter(token[0]) || token[0] == '_') && !token.Contains('#');

		private SourceLocation Location(Match token) => new SourceLocation(source, token.Index);

		private void Error(Match token, string message) =>
			Diagnostics.Add(new Diagnostic(DiagnosticSeverity.Error, message, Location(token)));
	}
}
