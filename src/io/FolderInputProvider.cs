/*
 * Reads source texts from a folder tree. The constructor stores the folder and logger, and
 * GetInputs searches the folder and all its subfolders for the pattern, loads each file whole and
 * logs the count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AX.Text;
using Microsoft.Extensions.Logging;

namespace AX.IoAbstraction.File
{
	/// <summary>Reads every file below a folder that matches the search pattern.</summary>
	public sealed class FolderInputProvider : IInputProvider
	{
		private readonly string folder;
		private readonly ILogger logger;

		public FolderInputProvider(string folder, ILogger logger)
		{
			this.folder = folder;
			this.logger = logger;
		}

		public IReadOnlyList<SourceText> GetInputs(string searchPattern)
		{
			// Sorting the paths ordinally gives the same order on every platform and run, since
			// Directory.GetFiles promises no order.
			var sources = Directory.GetFiles(folder, searchPattern, SearchOption.AllDirectories)
				.OrderBy(path => path, StringComparer.Ordinal)
				.Select(path => new SourceText(path, System.IO.File.ReadAllText(path)))
				.ToList();
			logger.LogDebug($"found {sources.Count} source(s) in {folder}");
			return sources;
		}
	}
}
