using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AX.Verifier.Win
{
	internal sealed class WinVerifier : IVerifier
	{
		private readonly string publicKey;

		public WinVerifier(string publicKey)
		{
			this.publicKey = publicKey;
		}

		public (bool isValid, string error) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly)
		{
			var invalidFiles = (assembly ?? Assembly.GetEntryAssembly())!.GetReferencedAssembliesRecursive()
				.Where(file => !IsSignedWithPublicKey(file))
				.ToList();
			return invalidFiles.Count == 0
				? (true, null)
				: (false, "not signed with the expected certificate: " + string.Join(", ", invalidFiles));
		}

		private bool IsSignedWithPublicKey(string file)
		{
			try
			{
				var key = X509Certificate.CreateFromSignedFile(file).GetPublicKey();
				return string.Join(" ", key.Select(b => b.ToString("x2"))) == publicKey;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}
	}
}
