using System;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.255.64262")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>The version of the assembly in source code.</summary>
    internal const string AssemblyVersion = "2.4.0.0";
    /// <summary>The name of the assembly without extension.</summary>
    internal const string AssemblyName = "stc";
    /// <summary>The build configuration of the assembly.</summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>The full version string in X.Y.Z.B format.</summary>
    internal const string AssemblyFileVersion = "2.4.4.1912";
    /// <summary>The semantic version from the NuGet package that built this assembly.</summary>
    internal const string AssemblyInformationalVersion = "2.4.4+7807b892ac";
    /// <summary>The title of the assembly.</summary>
    internal const string AssemblyTitle = "stc";
    /// <summary>The commit ID at the time the assembly was built.</summary>
    internal const string GitCommitId = "7807b892acc006715c986445f5c43a3a169791be";
    /// <summary>True if this version was built outside the context of a repo or any Git data could not be found.</summary>
    internal const bool IsPublicRelease = true;
    /// <summary>True if this was built as a final release version; or false if this was built as a prerelease version.</summary>
    internal const bool IsPrerelease = false;
    /// <summary>The date of the commit in UTC from which this version was built.</summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637829468470000000, DateTimeKind.Utc);
    /// <summary>The root namespace of the calling project, based on the project's root namespace or the name of the project file.</summary>
    internal const string RootNamespace = "AX.ST.Compiler.CLI";
}
