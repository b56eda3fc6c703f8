using System;

namespace AX.Text
{
	/// <summary>The name and text of one source file.</summary>
	public sealed class SourceText
	{
		public SourceText(string filename, string text)
		{
			Filename = filename;
			Text = text;
		}

		public string Filename { get; }

		public string Text { get; }

		/// <summary>Maps an offset into the text to its zero-based line and column.</summary>
		public LinePosition GetLinePosition(int offset)
		{
			// Offset 0 is handled apart because LastIndexOf cannot start at -1. An offset above
			// Text.Length throws.
			var lineStart = offset == 0 ? 0 : Text.LastIndexOf('\n', offset - 1) + 1;
			return new LinePosition(Text.AsSpan(0, lineStart).Count('\n'), offset - lineStart);
		}
	}

	public readonly record struct LinePosition(int Line, int Character);

	public readonly record struct LinePositionSpan(LinePosition StartLinePosition);

	public abstract class Location
	{
	}

	/// <summary>A place in a source text, given by its offset.</summary>
	public sealed class SourceLocation : Location
	{
		public SourceLocation(SourceText sourceText, int start)
		{
			SourceText = sourceText;
			Start = start;
		}

		public SourceText SourceText { get; }

		public int Start { get; }

		public LinePositionSpan GetLineSpan() => new LinePositionSpan(SourceText.GetLinePosition(Start));
	}
}
