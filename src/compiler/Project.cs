using SemanticVersioning;

namespace AX.ST.Compiler
{
	public enum OutputType
	{
		Executable,
		Library,
	}

	/// <summary>The app or lib package that a compile produces.</summary>
	public sealed record Project(string Name, Version Version, OutputType OutputType)
	{
		public static Project DefaultExecutable { get; } = new Project("default", new Version(0, 0, 0), OutputType.Executable);
	}
}
