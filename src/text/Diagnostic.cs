/*
 * Defines a diagnostic as a severity, a message and a location, plus any related locations with
 * their own messages.
 */
using System.Collections.Generic;

namespace AX.Text.Diagnostics
{
	/// <summary>
	/// Severities rise in order, so Error compares greatest.
	/// </summary>
	public enum DiagnosticSeverity
	{
		Hidden,
		Information,
		Warning,
		Error,
	}

	public sealed record DiagnosticRelatedInformation(Location Location, string Message);

	public sealed record Diagnostic(
		DiagnosticSeverity Severity,
		string Message,
		Location Location,
		params IReadOnlyList<DiagnosticRelatedInformation> RelatedInformation);
}
