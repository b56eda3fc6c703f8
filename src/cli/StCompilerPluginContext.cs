/*
 * Registry that plugins fill with target builder factories and analyzers, handed to them together
 * with the CommandLineApplication. Targets are keyed by id with the dictionary's default
 * case-sensitive comparison, and a duplicate of either kind is rejected with its own exception.
 * GetTargetBuilder runs the registered factory on every call and returns null for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AX.ST.Compiler.BackendPlugin.Itf;
using AX.Target.Builder.Itf;
using AX.Text.Analyzer;
using JetBrains.Annotations;
using McMaster.Extensions.CommandLineUtils;

namespace AX.ST.Compiler.CLI
{
    internal sealed class StCompilerPluginContext : IStCompilerPluginContext
    {
        private bool IsPublicBuild { get; }

        [NotNull] private IDictionary<string, Func<CreateTargetBuilderParams, IBuilder>> Builders { get; } = new Dictionary<string, Func<CreateTargetBuilderParams, IBuilder>>();

        /// <summary>
        /// A live view of the dictionary keys, so targets registered later show up in it too.
        /// </summary>
        [NotNull, ItemNotNull] public ICollection<string> TargetNames => Builders.Keys;

        [NotNull] private ICollection<IAnalyzer> Analyzers { get; } = new Collection<IAnalyzer>();

        public CommandLineApplication App { get; }

        public StCompilerPluginContext([NotNull] CommandLineApplication app, bool isPublicBuild = false)
        {
            App = app ?? throw new ArgumentNullException(nameof(app));
            IsPublicBuild = isPublicBuild;
        }

        public void RegisterTargetBuilder(string targetId, Func<CreateTargetBuilderParams, IBuilder> createBuilder)
        {
            _ = targetId ?? throw new ArgumentNullException(nameof(targetId));
            _ = createBuilder ?? throw new ArgumentNullException(nameof(createBuilder));

            if (Builders.ContainsKey(targetId))
            {
                throw new TargetAlreadyRegisteredException(targetId);
            }

            Builders.Add(targetId, createBuilder);
        }

        public void RegisterAnalyzer(IAnalyzer analyzer)
        {
            analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));

            // Contains uses the analyzer's equality, by default reference identity, so two
            // distinct instances of one type can both be registered.
            if (Analyzers.Contains(analyzer))
            {
                throw new AnalyzerAlreadyRegisteredException(analyzer.GetType().FullName);
            }

            Analyzers.Add(analyzer);
        }

        /// <summary>
        /// Returns the internal collection itself, so callers see later registrations and can
        /// change the list.
        /// </summary>
        public ICollection<IAnalyzer> GetAnalyzers() => Analyzers;

        public IBuilder GetTargetBuilder(string targetId, CreateTargetBuilderParams arg)
        {
            if (Builders.TryGetValue(targetId, out var buildFunc))
            {
                return buildFunc(arg);
            }

            return null;
        }

        public bool IsDevelopmentBuild => !IsPublicBuild;

        public bool TryGetTargetBuilderFunc(string targetId, out Func<CreateTargetBuilderParams, IBuilder> builderFunc)
            => Builders.TryGetValue(targetId, out builderFunc);
    }
}
