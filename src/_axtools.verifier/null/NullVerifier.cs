using System.Reflection;

namespace AX.Verifier.Null
{
	/// <summary>For systems without an Authenticode trust provider: every file is reported valid.</summary>
	internal sealed class NullVerifier : IVerifier
	{
		public (bool isValid, string error) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly) => (true, null);
	}
}
