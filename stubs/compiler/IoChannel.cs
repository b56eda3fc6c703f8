// Stand-in for the AX ST compiler core: what a compile returns to its caller.
using System.Text.Json;

namespace AX.ST.Compiler.Core.IoChannel
{
	public sealed record CompileContextOutput(int NumErrors, CompileStatistics Stats);

	public sealed record CompileStatistics(int Sources, int Lines, int Pous, int Errors, int Warnings, int Cores, long ElapsedMilliseconds)
	{
		public string ToJson() => JsonSerializer.Serialize(this);
	}
}
