/*
 * Writes output files under one folder. The class is its own IOutput, so GetOutput returns the
 * same instance each time.
 */
using System.IO;
using Microsoft.Extensions.Logging;

namespace AX.IoAbstraction.File
{
	/// <summary>Writes the output files into a folder.</summary>
	public sealed class FolderOutputProvider : IOutputProvider, IOutput
	{
		private readonly string folder;
		private readonly ILogger logger;

		public FolderOutputProvider(string folder, ILogger logger)
		{
			this.folder = folder;
			this.logger = logger;
		}

		public IOutput GetOutput() => this;

		public void Write(string relativePath, string text)
		{
			var path = Path.Combine(folder, relativePath);
			// Creates any missing parent folders first, so a nested path such as "a/b.txt" can be
			// written; folders that already exist are left as they are.
			Directory.CreateDirectory(Path.GetDirectoryName(path)!);
			System.IO.File.WriteAllText(path, text);
			logger.LogDebug($"wrote {path}");
		}
	}
}
