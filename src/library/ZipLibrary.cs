using System;
using System.IO;
using System.IO.Compression;

namespace AX.Library
{
	/// <summary>A .lib package that stc wrote.</summary>
	public sealed class ZipLibrary
	{
		private readonly string path;

		public ZipLibrary(string path, Func<string, byte[]> calculateChecksum)
		{
			this.path = path;
			Name = Path.GetFileNameWithoutExtension(path);
			Checksum = calculateChecksum(path);
		}

		public string Name { get; }

		public byte[] Checksum { get; }

		/// <summary>The text of the named entry, or null when the package has none.</summary>
		public string ReadEntry(string entryName)
		{
			using var archive = ZipFile.OpenRead(path);
			using var stream = archive.GetEntry(entryName)?.Open();
			return stream == null ? null : new StreamReader(stream).ReadToEnd();
		}
	}
}
