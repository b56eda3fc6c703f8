using System;
using System.Collections.Generic;
using System.Linq;
using AX.ST.Semantic;

namespace AX.ST.Compiler.CLI
{
    internal static partial class Features
    {
        /// <summary>
        /// Internal-only flags are dropped for public builds, otherwise every FeatureFlags value is
        /// offered. The result is lazy and re-evaluated on each enumeration.
        /// </summary>
        public static IEnumerable<FeatureFlags> GetAvailable(bool isPublicBuild)
        {
            // enumerate over all features
            IEnumerable<FeatureFlags> allFeatures = Enum.GetValues(typeof(FeatureFlags)).Cast<FeatureFlags>();

            if (isPublicBuild)
            {
                // remove feature flags, that shall only be used internal
                allFeatures = allFeatures.Except(InternalFeatures);
            }

            return allFeatures;
        }

        /// <summary>
        /// Mirrors GetAvailable: a flag is unavailable only when the build is public and the flag
        /// is internal.
        /// </summary>
        public static bool IsAvailable(FeatureFlags flag, bool isPublicBuild)
        {
            // only allow available feature flags
            if (isPublicBuild && InternalFeatures.Contains(flag))
            {
                return false;
            }

            return true;
        }
    }
}
