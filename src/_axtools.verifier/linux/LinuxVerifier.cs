using System.Reflection;

namespace AX.Verifier.Linux
{
	/// <summary>Linux has no Authenticode trust provider, so every file is reported valid.</summary>
	internal sealed class LinuxVerifier : IVerifier
	{
		public (bool isValid, string error) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly) => (true, null);
	}
}
