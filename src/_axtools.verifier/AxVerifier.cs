/*
 * Runs startup gate checks whose switches come from VerifierConfiguration: a signature check on
 * referenced assemblies, done by the platform verifier that VerifierFactory picks, and an expiry
 * check against a configured timestamp. Each failing check ends the process with its own negative
 * exit code, so RunChecksOnStartup does not return after a failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace AX.Verifier
{
	[ExcludeFromCodeCoverage]
	internal static class AxVerifier
	{
		private const int DaysPerWeek = 7;
		private const int UsagePeriodInWeeks = 26;

		public static void RunChecksOnStartup()
		{
			CheckReferencedFilesAreSignedWithCorrectCertificate();
			CheckUsagePeriod();
		}

		public static void CheckReferencedFilesAreSignedWithCorrectCertificate(Assembly assembly = null)
		{
			if (!VerifierConfiguration.CheckPublicKey)
			{
				return;
			}

			(var isValid, var error) = VerifierFactory.Create().CheckReferencedAssembliesAreSignedWithCorrectCertificate(assembly);

			if (!isValid)
			{
				if (VerifierConfiguration.RuntimeDebugInfo)
				{
					Console.Error.WriteLine("public key check failed");
					Console.Error.WriteLine(error);
				}
				Environment.Exit(-1000);
			}
		}

		public static void CheckUsagePeriod()
		{
			if (!VerifierConfiguration.CheckUsagePeriod)
			{
				return;
			}

			// The value is parsed with invariant-culture rules whatever the machine's locale is.
			// The package expires 182 days (26 × 7) after that moment, compared with the current
			// UTC time.
			if (DateTime.UtcNow > DateTime.Parse(VerifierConfiguration.UsagePeriodValidTill, CultureInfo.InvariantCulture).AddDays(UsagePeriodInWeeks * DaysPerWeek))
			{
				Console.Error.WriteLine("The usage period for this package has expired. Please install a newer version.");
				Environment.Exit(-1001);
			}
		}

		public static bool CheckIsPublicBuild() => VerifierConfiguration.IsPublicBuild;
	}
}
