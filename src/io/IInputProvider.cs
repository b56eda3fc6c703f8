using System.Collections.Generic;
using AX.Text;

namespace AX.IoAbstraction
{
	public interface IInputProvider
	{
		IReadOnlyList<SourceText> GetInputs(string searchPattern);
	}

	public interface IOutputProvider
	{
		IOutput GetOutput();
	}

	/// <summary>Where the compiler and the target builder write their files to.</summary>
	public interface IOutput
	{
		void Write(string relativePath, string text);
	}
}
