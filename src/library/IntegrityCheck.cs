using System.IO;
using System.Security.Cryptography;

namespace AX.Integrity
{
	public static class IntegrityCheck
	{
		/// <summary>The SHA-256 hash of a file.</summary>
		public static byte[] CalculateChecksumAsByteArray(string path)
		{
			using var stream = File.OpenRead(path);
			return SHA256.HashData(stream);
		}
	}
}
