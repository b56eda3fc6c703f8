using System;
using System.IO;

namespace AX.Library.Extensions
{
	public static class PathUtils
	{
		/// <summary>True when both paths name one folder once made full paths.</summary>
		public static bool AreDirectoriesEqual(string first, string second) =>
			string.Equals(FullDirectoryPath(first), FullDirectoryPath(second),
				OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

		private static string FullDirectoryPath(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
	}
}
