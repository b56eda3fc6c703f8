/*
 * Declares bit-flag option sets for semantic analysis; None is zero.
 */
using System;

namespace AX.ST.Semantic
{
	[Flags]
	public enum FeatureFlags
	{
		None = 0,
	}

	[Flags]
	public enum SemanticOptions
	{
		None = 0,
		ReportHints = 1,
	}
}
