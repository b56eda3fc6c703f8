/*
 * Combines several input providers. GetInputs concatenates their results in the order the
 * providers were passed, and Dispose disposes only those that are disposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AX.Text;

namespace AX.IoAbstraction
{
	/// <summary>Joins the sources of several input providers.</summary>
	public sealed class MultipleInputProvider : IInputProvider, IDisposable
	{
		private readonly IInputProvider[] providers;

		public MultipleInputProvider(params IInputProvider[] providers)
		{
			this.providers = providers;
		}

		public IReadOnlyList<SourceText> GetInputs(string searchPattern) =>
			providers.SelectMany(p => p.GetInputs(searchPattern)).ToList();

		public void Dispose()
		{
			// Providers that do not implement IDisposable, such as FolderInputProvider, are
			// skipped.
			foreach (var provider in providers.OfType<IDisposable>())
			{
				provider.Dispose();
			}
		}
	}
}
