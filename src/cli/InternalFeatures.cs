using AX.ST.Semantic;

namespace AX.ST.Compiler.CLI
{
    internal static partial class Features
    {
        // no feature is internal
        private static readonly FeatureFlags[] InternalFeatures = { };
    }
}
