/*
 * Declares a sink that receives diagnostics one call at a time.
 */
using AX.Text.Diagnostics;

namespace AX.ST.Compiler
{
	public interface IDiagLogger
	{
		void Log(Diagnostic diagnostic);
	}
}
