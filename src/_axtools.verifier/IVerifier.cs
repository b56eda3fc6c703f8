using System.Reflection;

namespace AX.Verifier
{
	internal interface IVerifier
	{
		/// <summary>Checks the files beside the assembly (null: the entry assembly) for the expected signature.</summary>
		(bool isValid, string error) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly);
	}
}
