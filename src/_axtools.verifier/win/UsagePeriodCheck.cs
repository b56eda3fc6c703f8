/*
 * Decides whether an SDK build timestamp stored under the current user's registry hive is still
 * within a 12-week window. A missing key or value gives false with a fixed message, and any
 * exception, a parse failure included, is caught and returned as false with its text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.Win32;

namespace AX.Verifier.Win
{
	[ExcludeFromCodeCoverage]
	internal static class UsagePeriodCheck
	{
		public const string Keyname = "Software\\Siemens\\AX SDK";
		public const string ValueName = "SdkBuildTime";
		private const int DaysPerWeek = 7;
		private const int UsagePeriodInWeeks = 12;

		public static (bool, string) Check()
		{
			try
			{
				var key = Registry.CurrentUser.OpenSubKey(Keyname);
				if (key == null)
				{
					return (false, "AX SDK usage period could not be checked");
				}

				var value = key.GetValue(ValueName);
				if (value == null)
				{
					return (false, "AX SDK usage period could not be checked");
				}

				var buildTime = DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
				var validUntil = buildTime.AddDays(UsagePeriodInWeeks * DaysPerWeek);
				// Example: a build time T stays valid until T plus 84 days; at exactly that moment
				// CompareTo returns 0 and the result is false.
				var isValid = validUntil.CompareTo(DateTime.UtcNow) > 0;
				var message = isValid ? "AX SDK usage within usage period" : "AX SDK usage outside usage period";
				return (isValid, message);
			}
			catch (Exception e)
			{
				return (false, $"Unexpected exception occured: {e}");
			}
		}
	}
}
