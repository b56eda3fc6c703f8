/*
 * Loads plugins through a fluent builder. The Searching methods queue directory sources, and each
 * With or Run call replaces the earlier setting. PerformLoad resolves each source and skips
 * folders that do not exist. It loads every matching assembly in ordinal path order and creates
 * each exported concrete type assignable to T. It runs the post-load action on each one and
 * returns it paired with its file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace AX.PluginLoader
{
	/// <summary>Finds plugin assemblies and creates the plugins they hold.</summary>
	public static class PluginLoader
	{
		public static IBuilder<T> CreateBuilder<T>()
			where T : class => new Builder<T>();

		public interface IBuilder<T>
		{
			IBuilder<T> SearchingEnvVar(string name);

			IBuilder<T> SearchingDirectory(string path);

			IBuilder<T> WithSearchPattern(string pattern);

			IBuilder<T> RunPostLoad(Action<T> postLoad);

			IBuilder<T> WithLoggingFunction(Action<LogLevel, string> log);

			IEnumerable<(T plugin, string path)> PerformLoad();
		}

		private sealed class Builder<T> : IBuilder<T>
			where T : class
		{
			/// <summary>
			/// Stored as functions, so an environment variable is read when PerformLoad runs, not
			/// when it is registered.
			/// </summary>
			private readonly List<Func<string>> directories = new List<Func<string>>();
			private string searchPattern = "*.dll";
			private Action<T> runPostLoad = _ => { };
			private Action<LogLevel, string> logFunction = (_, _) => { };

			public IBuilder<T> SearchingEnvVar(string name) => Add(() => Environment.GetEnvironmentVariable(name));

			public IBuilder<T> SearchingDirectory(string path) => Add(() => path);

			public IBuilder<T> WithSearchPattern(string pattern)
			{
				searchPattern = pattern;
				return this;
			}

			public IBuilder<T> RunPostLoad(Action<T> postLoad)
			{
				runPostLoad = postLoad;
				return this;
			}

			public IBuilder<T> WithLoggingFunction(Action<LogLevel, string> log)
			{
				logFunction = log;
				return this;
			}

			public IEnumerable<(T plugin, string path)> PerformLoad()
			{
				var plugins = new List<(T, string)>();
				// An unset variable yields null, and Directory.Exists(null) is false, so that
				// source is skipped.
				foreach (var directory in directories.Select(d => d()).Where(Directory.Exists))
				{
					foreach (var path in Directory.GetFiles(directory, searchPattern).OrderBy(p => p, StringComparer.Ordinal))
					{
						logFunction(LogLevel.Information, $"loading plugin {path}");
						var types = Assembly.LoadFrom(path).GetExportedTypes()
							.Where(t => !t.IsAbstract && typeof(T).IsAssignableFrom(t));
						// Activator.CreateInstance needs a public parameterless constructor; a
						// type without one throws, and that ends the whole load.
						foreach (var plugin in types.Select(t => (T)Activator.CreateInstance(t)))
						{
							runPostLoad(plugin);
							plugins.Add((plugin, path));
						}
					}
				}

				return plugins;
			}

			private IBuilder<T> Add(Func<string> directory)
			{
				directories.Add(directory);
				return this;
			}
		}
	}
}
