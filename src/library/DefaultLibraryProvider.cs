/*
 * Collects libraries in registration order and keeps duplicates. GetTargetLibraries returns the
 * list itself, so later registrations show through it.
 */
using System.Collections.Generic;

namespace AX.Library
{
	/// <summary>The libraries that a compile references.</summary>
	public sealed class DefaultLibraryProvider
	{
		private readonly List<ZipLibrary> libraries = new List<ZipLibrary>();

		public void RegisterLibrary(ZipLibrary library) => libraries.Add(library);

		public IReadOnlyList<ZipLibrary> GetTargetLibraries() => libraries;
	}
}
