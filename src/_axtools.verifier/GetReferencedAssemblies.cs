/*
 * Extension that lists the DLL paths in an assembly's directory and all its subdirectories,
 * leaving out files whose names begin with api, Microsoft or System.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AX.Verifier
{
	[ExcludeFromCodeCoverage]
	internal static class GetReferencedAssemblies
	{
		public static IEnumerable<string> GetReferencedAssembliesRecursive(this Assembly assembly)
		{
			if (assembly == null) throw new ArgumentNullException(nameof(assembly));

			// search all assemblies in assembly folder except system, microsoft and api dlls
			return Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(assembly.Location), "*.dll", SearchOption.AllDirectories)
				.Where(p =>
				{
					var pathFileName = Path.GetFileName(p);
					// StartsWith here is case-sensitive, so a file named system.foo.dll stays in
					// the result; the query is lazy, and only the null check runs before the
					// caller enumerates.
					return !pathFileName.StartsWith("api") && !pathFileName.StartsWith("Microsoft") && !pathFileName.StartsWith("System");
				});
		}
	}
}
