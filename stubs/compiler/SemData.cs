// Stand-in for the AX ST compiler core: the POU and variable records that the compiler hands to the target builder
// and writes as symbol information.
using System.Collections.Generic;
using System.Text.Json.Serialization;
using AX.Text;

namespace AX.ST.Compiler.Core.SemData
{
	public sealed record Variable(string Name, string Section, string Type)
	{
		[JsonIgnore]
		public SourceLocation Location { get; init; }
	}

	public sealed record Pou(string Kind, string Name, string ReturnType, IReadOnlyList<Variable> Variables)
	{
		[JsonIgnore]
		public SourceLocation Location { get; init; }

		/// <summary>The identifiers that the body uses.</summary>
		[JsonIgnore]
		public ISet<string> UsedNames { get; init; }

		/// <summary>The identifiers that the body assigns (<c>name :=</c>).</summary>
		[JsonIgnore]
		public ISet<string> AssignedNames { get; init; }
	}

	/// <summary>The symbol information of an app or lib package, written as symbols.json.</summary>
	public sealed record SymbolInfo(string Project, string Version, string Kind, IReadOnlyList<Pou> Pous)
	{
		public const string EntryName = "symbols.json";
	}
}
