/*
 * Builds the stc command-line application and runs one compilation from it. Create registers the
 * options, then loads and initializes the backend plugins into the static PluginContext, because
 * the plugins supply the target names the -t option accepts. It also arranges for the app logger
 * to be built only once parsing has finished. RunCompiler then reads the options and collects the
 * *.st sources and referenced libraries. It prepares the output and obj directories, starts the
 * target builder on a background task and runs CompilerDriver. It zips the obj directory into the
 * package and returns the error count as the exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AX.Integrity;
using AX.IoAbstraction;
using AX.IoAbstraction.File;
using AX.Library;
using AX.Library.Extensions;
using AX.PluginLoader;
using AX.ST.Compiler;
using AX.ST.Compiler.BackendPlugin.Itf;
using AX.ST.Compiler.CLI;
using AX.ST.Compiler.CLI.Logging;
using AX.ST.Semantic;
using AX.Target.Builder.Itf;
using AX.Text.Analyzer;
using AX.Verifier;
using JetBrains.Annotations;
using McMaster.Extensions.CommandLineUtils;
using McMaster.Extensions.CommandLineUtils.Validation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SemanticVersioning;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace AX.ST.Compiler.CLI
{
	/// <summary>
	/// Create fills every option property and RunCompiler reads them, so RunCompiler only works on
	/// an instance built by Create.
	/// </summary>
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
	internal sealed class CLIApp : CommandLineApplication
	{
		/// <summary>
		/// A relative name that GetDirectory joins to the current directory when -o is absent or
		/// empty.
		/// </summary>
		private const string DefaultOutputDirectory = "output";
		/// <summary>
		/// Intermediate artifacts land here; the whole folder is zipped into the package after
		/// compiling.
		/// </summary>
		private const string ObjectOutputDirectory = "obj";
		/// <summary>
		/// Used as a plugin search location and, on Windows, checked by RunCompiler to log a
		/// warning when it is set.
		/// </summary>
		private const string EnvironmentVarForPluginDir = "STC_PLUGIN_DIR";

		/// <summary>
		/// This is a plugins folder beside the assembly that contains Program; the null-forgiving
		/// operator assumes Location has a directory part.
		/// </summary>
		internal static readonly string DefaultPluginPath = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location)!, "plugins");

		/// <summary>
		/// Assigned only in the OnParsingComplete callback, so it stays null until parsing
		/// finishes; RunCompiler depends on that order.
		/// </summary>
		private ILogger appLogger;
		private IDiagLogger diagLogger;
		private static bool IsOsWindows { get; } = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
		/// <summary>
		/// Applies when -l is absent and also appears in that option's help text.
		/// </summary>
		private static LogLevel DefaultAppLogLevel => LogLevel.Information;

		public CLIApp(IConsole console)
			: base(console)
		{
			// Kept so that DiagLogger and the plugin-load logging write to the same console as the
			// base application.
			Console = console;
		}

		/// <summary>
		/// In public builds Create replaces this with a required variant.
		/// </summary>
		private CommandOption<string> InputOption { get; set; }
		public CommandOption<string> LibOption { get; private set; }
		public CommandOption<string> OutputOption { get; private set; }

		private IConsole Console { get; }
		public CommandOption<string> EnableFeatureOption { get; private set; }
		public CommandOption OneCoreOption { get; private set; }
		private CommandOption<string> CompileToOption { get; set; }
		public CommandOption<string> WriteStatisticsToOption { get; private set; }

		public CommandOption<string> ObjDirOption { get; private set; }

		public CommandOption<LogLevel> LogLevelOption { get; private set; }
		public CommandOption WarnOutputNotAssignedOption { get; private set; }
		public CommandOption EnableHintsOption { get; private set; }
		public CommandOption<SymbolInfoFormat> SymbolInfoFormatOption { get; private set; }
		/// <summary>
		/// Static and reassigned by every Create call, so a later Create changes the context that
		/// an earlier instance's RunCompiler sees.
		/// </summary>
		public static StCompilerPluginContext PluginContext { get; private set; }
		/// <summary>
		/// Null unless at least two targets are loaded; with exactly one, DefaultTarget holds its
		/// name instead.
		/// </summary>
		public CommandOption<string> TargetOption { get; private set; }
		public string DefaultTarget { get; private set; }
		/// <summary>
		/// Both this and LaunchDebuggerOnStartOption stay null in public builds, so every reader
		/// checks for null.
		/// </summary>
		public CommandOption ShowDetailedVersionOption { get; private set; }
		public CommandOption LaunchDebuggerOnStartOption { get; private set; }

		/// <summary>
		/// Null overrides fall back to the physical console, a console logger factory and a
		/// DiagLogger on the console. checkIsPublicBuild is called separately for the feature list,
		/// the feature validator, the plugin context and the debug-option branch.
		/// </summary>
		internal static CLIApp Create(
			IConsole overrideConsole,
			ILogger overrideAppLogger,
			IDiagLogger overrideDiagLogger,
			Func<bool> checkIsPublicBuild)
		{
			var console = overrideConsole ?? PhysicalConsole.Singleton;
			var app = new CLIApp(console) { Name = "stc" };
			app.HelpOption();
			app.VersionOptionFromAssemblyAttributes(Assembly.GetExecutingAssembly());
			app.InputOption = app.Option<string>("-i|--input", "A directory containing all source files to be compiled.", CommandOptionType.MultipleValue)
				.Accepts(p => p.ExistingDirectory());
			// Accepts an existing directory, or an existing file that must end in .lib.
			app.LibOption = app.Option<string>("--lib", "The path to a dependent AX .lib file.", CommandOptionType.MultipleValue)
				.Accepts(p => p.ExistingFileOrDirectory().IfExistingFileThenHasExtension(".lib"));
			app.OutputOption = app.Option<string>("-o|--output",
				"The directory where all compile artifacts are output to. If omitted, a \"output\" subfolder will be automatically created in current working directory.",
				CommandOptionType.SingleValue)
				.Accepts(p => p.LegalFilePath());

			// The help text and the validator both call checkIsPublicBuild, so the listed features
			// match the ones that pass validation.
			var availableFeatures = string.Join(", ", Features.GetAvailable(checkIsPublicBuild()).Select(c => c.ToString()));
			app.EnableFeatureOption = app.Option<string>("--enable-feature", $"enable not-yet-released features. Use at your own risk. Available features: {availableFeatures}",
				CommandOptionType.MultipleValue)
				.Accepts(p => p.CheckFlagIsSupported(checkIsPublicBuild()));

			app.OneCoreOption = app.Option("-1|--1core",
				"Forces the compiler to run with 1 processor core only. If omitted, all available cores are used.",
				CommandOptionType.NoValue);

			// No validator is attached here; GetProject parses the value, so a malformed value is
			// only reported once RunCompiler runs.
			app.CompileToOption = app.Option<string>("--compile-to",
				"Generates a versioned app or lib package. The argument must be of the form <type>:<name>:<semver>." +
				Environment.NewLine +
				"<type> must either be 'app' or 'lib'. Example: app:MyApp:1.0.3 will create the package MyApp.app in version 1.0.3." +
				Environment.NewLine +
				"If omitted, a default app package '" + Project.DefaultExecutable.Name + "' will be created.", CommandOptionType.SingleValue);

			app.WriteStatisticsToOption = app.Option<string>("--write-statistics-to",
				"Writes statistics data to the given file. Directory must exist.", CommandOptionType.SingleValue)
				.Accepts(p => p.LegalFilePath());

			// Not validated at parse time; GetDirectory resolves it and falls back to "obj".
			app.ObjDirOption = app.Option<string>("--object-dir",
				"The object directory to write intermediate files to.", CommandOptionType.SingleValue);

			// Names match without regard to case, so "debug" parses to LogLevel.Debug.
			app.LogLevelOption = app.Option<LogLevel>("-l|--log",
					$"Controls the output verbosity of the compiler. Defaults to {DefaultAppLogLevel}.", CommandOptionType.SingleValue)
				.Accepts(p => p.Enum<LogLevel>(ignoreCase: true));

			app.WarnOutputNotAssignedOption = app.Option("-fwarn-output-not-assigned",
				"warn when outputs or return value is not assigned.",
				CommandOptionType.NoValue);

			app.EnableHintsOption = app.Option("-fhints",
				"enable hints reported by the compiler.",
				CommandOptionType.NoValue);

			app.SymbolInfoFormatOption = app.Option<SymbolInfoFormat>("--sym-format",
					$"Controls the output format of the symbol information. Defaults to {SymbolInfoFormat.Json}.", CommandOptionType.SingleValue)
				.Accepts(p => p.Enum<SymbolInfoFormat>(ignoreCase: true));

			// Plugins must be initialized before PopulateAppWithTargetOpt, which reads the target
			// names they registered in the context.
			PluginContext = CreatePluginContext(app, checkIsPublicBuild);
			(string defaultTarget, CommandOption<string> targetOption) = PopulateAppWithTargetOpt(app, PluginContext);

			app.TargetOption = targetOption;
			app.DefaultTarget = defaultTarget;

			// Non-public builds get the two debugging switches, while public builds instead make
			// -i mandatory.
			if (!checkIsPublicBuild())
			{
				app.ShowDetailedVersionOption = app.Option(
					"--dump-git-revision",
					"outputs the git revision this executable was built from",
					CommandOptionType.NoValue);

				app.LaunchDebuggerOnStartOption = app.Option(
					"--launch-debugger-on-start",
					"launch debugger on start of the executable (after option parsing)",
					CommandOptionType.NoValue);
			}
			else
			{
				// With -i required, parsing rejects a public-build command line that has no input
				// folder.
				app.InputOption = app.InputOption.IsRequired();
			}

			app.diagLogger = overrideDiagLogger ?? new DiagLogger(app.Console);

			// The logger is built after parsing so that the -l value is known; an override logger
			// ignores -l.
			app.OnParsingComplete(_ =>
			{
				if (overrideAppLogger == null)
				{
					using var serviceProvider = CreateServiceProvider(app.LogLevelOption.HasValue() ? app.LogLevelOption.ParsedValue : DefaultAppLogLevel);
					app.appLogger = serviceProvider.GetService<ILoggerFactory>().CreateLogger("stc");
				}
				else
				{
					app.appLogger = overrideAppLogger;
				}
			});

			// RunCompiler's return value becomes the process exit code.
			app.OnExecute(app.RunCompiler);

			return app;
		}

		/// <summary>
		/// Returns 0 after the revision dump and 1 when no target exists or feature parsing fails.
		/// It returns int.MaxValue when there are no sources, --compile-to is bad, output
		/// preparation fails or no target builder is found, and otherwise the number of compile
		/// errors.
		/// </summary>
		internal int RunCompiler()
		{
			// Runs before any other work so a debugger can attach to the whole compile.
			CheckLaunchDebugger(LaunchDebuggerOnStartOption, appLogger);

			// Only reachable in non-public builds, because the option object is null otherwise.
			if (ShowDetailedVersionOption != null && ShowDetailedVersionOption.HasValue())
			{
				appLogger.LogInformation(
					"repository: https://git.example/compiler/st-compiler" + Environment.NewLine);
				appLogger.LogInformation(
					$"revision: {ThisAssembly.GitCommitId}" + Environment.NewLine);
				return 0;
			}

			// Only the user and machine scopes are read; when both are set, the message shows the
			// user value.
			if (IsOsWindows)
			{
				var userPluginDir = Environment.GetEnvironmentVariable(EnvironmentVarForPluginDir, EnvironmentVariableTarget.User);
				var machinePluginDir = Environment.GetEnvironmentVariable(EnvironmentVarForPluginDir, EnvironmentVariableTarget.Machine);
				if (userPluginDir != null || machinePluginDir != null)
				{
					appLogger.LogWarning($"Using custom environment variable '{EnvironmentVarForPluginDir}'='{userPluginDir ?? machinePluginDir}'.");
				}
			}

			// An explicit -t value wins, otherwise the single default target is used; with no
			// loaded targets both are null and the method exits.
			var targetName = TargetOption != null && TargetOption.HasValue()
				? TargetOption.ParsedValue
				: DefaultTarget;

			if (string.IsNullOrEmpty(targetName))
			{
				appLogger.LogError("No backend target available. Exiting.");
				return 1;
			}

			// Register libs
			var libraryProvider = new DefaultLibraryProvider();
			RegisterReferencedLibs(libraryProvider, LibOption);

			// determine enable features flags
			var (success, featureFlags, featureFlagError) = GetFeatureFlags(EnableFeatureOption);
			if (!success)
			{
				appLogger.LogError(featureFlagError);
				return 1;
			}

			if (featureFlags != FeatureFlags.None)
			{
				appLogger.LogInformation($"using features: {featureFlags}");
			}

			// One FolderInputProvider per -i folder, merged into one provider that is disposed
			// when the method returns.
			using var inputProvider = new MultipleInputProvider(InputOption.ParsedValues
				.Select(inputArg => CreateFolderInputProvider(inputArg, appLogger))
				.ToArray());

			var sources = inputProvider.GetInputs("*.st");
			if (sources.Count == 0)
			{
				appLogger.LogError($"did not find any ST source to compile");
				return int.MaxValue;
			}

			// determine project to compile to
			var (projectSuccess, project, projectError) = GetProject(CompileToOption);
			if (!projectSuccess)
			{
				appLogger.LogError(projectError);
				return int.MaxValue;
			}

			// prepare directories
			var outputDirectory = GetDirectory(OutputOption, DefaultOutputDirectory);
			var intermediateObjectDirectory = GetDirectory(ObjDirOption, ObjectOutputDirectory);
			// This check must come before PrepareDirectory, which would otherwise empty an input
			// folder that equals the output or obj directory.
			var outputProvider = GetOutputProvider(InputOption.ParsedValues, outputDirectory, intermediateObjectDirectory, appLogger);
			var output = outputProvider?.GetOutput();
			if (output == null)
			{
				appLogger.LogError($"failed to prepare output");
				return int.MaxValue;
			}

			// Removes everything left in both directories from earlier runs, or creates them if
			// they are missing.
			PrepareDirectory(outputDirectory);
			PrepareDirectory(intermediateObjectDirectory);

			// prepare backend
			// use a background task for the backend since it might run asynchronously
			targetName = targetName.ToLowerInvariant();
			if (!PluginContext.TryGetTargetBuilderFunc(targetName, out var createBuilder))
			{
				appLogger.LogError($"failed to prepare target builder");
				return int.MaxValue;
			}

			// The builder factory runs on a thread-pool task, and the task itself goes into
			// CompilerSettings. The final argument tells the builder whether a library rather than
			// an app is produced.
			var backendTask = Task.Run(() => createBuilder(new CreateTargetBuilderParams(Options, output, libraryProvider.GetTargetLibraries(), project.OutputType == OutputType.Library)));

			var analyzers = PluginContext.GetAnalyzers();

			var flags = GetCompilerFlags(OneCoreOption, WarnOutputNotAssignedOption);

			string statisticsOutputFile = null;
			if (WriteStatisticsToOption.HasValue())
			{
				statisticsOutputFile = WriteStatisticsToOption.ParsedValue;
			}

			// Starts with no options, and -fhints adds ReportHints.
			SemanticOptions semanticOptions = 0;
			if (EnableHintsOption.HasValue())
			{
				semanticOptions |= SemanticOptions.ReportHints;
			}

			CompilerSettings compilerSettings = new CompilerSettings(sources, backendTask, analyzers, flags, featureFlags, output, semanticOptions)
			{
				Libraries = libraryProvider,
				Project = project,
				SymbolInfoFormat = SymbolInfoFormatOption.ParsedValue
			};

			var compileResult = new CompilerDriver()
				.WithAppLogger(appLogger)
				.WithDiagLogger(diagLogger)
				.WithCompilerSettings(compilerSettings)
				.PerformCompile();

			(outputProvider as IDisposable)?.Dispose();

			// The extension follows the project type; for example, lib:Motor:1.2.0 yields
			// Motor.lib in the output directory.
			var artifactKind = project.OutputType == OutputType.Library
				? "lib"
				: "app";

			var projectFilePath = Path.Join(outputDirectory, $"{project.Name}.{artifactKind}");
			// CreateFromDirectory fails if the package file already exists, but PrepareDirectory
			// emptied the output directory earlier in this run.
			ZipFile.CreateFromDirectory(
				intermediateObjectDirectory,
				projectFilePath);

			if (statisticsOutputFile != null)
			{
				File.WriteAllText(statisticsOutputFile, compileResult.Stats.ToJson());
			}

			// Because the error count is also the exit code, any compile error gives a non-zero
			// exit.
			appLogger.LogInformation($"Compile finished with {compileResult.NumErrors} error(s).");
			appLogger.LogDebug(compileResult.Stats.ToJson());
			return compileResult.NumErrors;
		}

		/// <summary>
		/// Returns an absolute path: a rooted option value as given, or a relative value joined to
		/// the current directory. When the option is missing or empty it uses the default, so "-o
		/// build" from /work gives /work/build.
		/// </summary>
		[NotNull]
		private static string GetDirectory([NotNull] CommandOption dirOption, string defaultDirectory)
		{
			string directory;
			if (dirOption.HasValue() && !string.IsNullOrEmpty(dirOption.Value()))
			{
				var dirOptionValue = dirOption.Value();

				if (Path.IsPathRooted(dirOptionValue))
				{
					directory = dirOption.Value();
				}
				else
				{
					directory = Path.Combine(Environment.CurrentDirectory, dirOptionValue);
				}
			}
			else
			{
				directory = Path.Combine(Environment.CurrentDirectory, defaultDirectory);
			}

			return directory;
		}

		/// <summary>
		/// Empties an existing directory but keeps it: files first, then each subdirectory
		/// recursively. A missing directory is created instead, and deletion errors propagate to
		/// the caller.
		/// </summary>
		private static void PrepareDirectory([NotNull] string directory)
		{
			if (Directory.Exists(directory))
			{
				var di = new DirectoryInfo(directory);
				foreach (FileInfo file in di.GetFiles())
				{
					file.Delete();
				}
				foreach (DirectoryInfo subDirectory in di.GetDirectories())
				{
					subDirectory.Delete(true);
				}
			}
			else
			{
				Directory.CreateDirectory(directory);
			}
		}

		/// <summary>
		/// A null option means a public build, where this switch is never registered.
		/// </summary>
		[ExcludeFromCodeCoverage]
		private static void CheckLaunchDebugger(CommandOption launchDebuggerOnStart, ILogger appLogger)
		{
			if (launchDebuggerOnStart != null && launchDebuggerOnStart.HasValue())
			{
				appLogger.LogInformation("launching debugger...");
				Debugger.Launch();
			}
		}

		private static void CopyFilesRecursively(string sourcePath, string targetPath)
		{
			var filePaths = Directory.GetFiles(sourcePath, "*.*", SearchOption.TopDirectoryOnly);

			Parallel.ForEach(filePaths, (newPath) =>
			{
				File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
			});
		}

		/// <summary>
		/// With two or more targets it adds -t, restricted to their names. With exactly one it
		/// returns that name as the default and adds no option, and with none it returns (null,
		/// null).
		/// </summary>
		private static (string defaultTarget, CommandOption<string> targetOption) PopulateAppWithTargetOpt(CommandLineApplication app,
			StCompilerPluginContext pluginContext)
		{
			CommandOption<string> targetOption = null;
			string defaultTarget = null;

			if (pluginContext.TargetNames.Count > 1)
			{
				var targetNames = pluginContext.TargetNames.ToArray();
				targetOption = app.Option<string>(
						"-t|--target",
						"Specifies for which target to compile." +
						Environment.NewLine +
						"Supported values: " + string.Join(", ", targetNames),
						CommandOptionType.SingleValue)
					.Accepts(p => p.Values(targetNames));
			}
			else if (pluginContext.TargetNames.Count == 1)
			{
				defaultTarget = pluginContext.TargetNames.First();
			}

			return (defaultTarget, targetOption);
		}

		/// <summary>
		/// Setting LOG_STC_PLUGIN_LOAD to any value echoes loader messages to the app console. Each
		/// loaded plugin's Initialize receives the same context, which Create then stores.
		/// </summary>
		private static StCompilerPluginContext CreatePluginContext([NotNull] CLIApp app, [NotNull] Func<bool> checkPublicBuild)
		{
			var loader = ConfigurePluginLoader();

			if (Environment.GetEnvironmentVariable("LOG_STC_PLUGIN_LOAD") != null)
			{
				loader = loader.WithLoggingFunction((_, s) => app.Console.WriteLine(s));
			}

			var plugins = loader.PerformLoad();

			var pluginContext = new StCompilerPluginContext(app, checkPublicBuild());

			foreach (var (plugin, _) in plugins)
			{
				plugin.Initialize(pluginContext);
			}

			return pluginContext;
		}

		/// <summary>
		/// For example, -1 together with -fwarn-output-not-assigned gives UseOnlyOneCore |
		/// WarnOutputNotAssigned.
		/// </summary>
		private static CompilerFlags GetCompilerFlags([NotNull] CommandOption oneCoreOption,
			[NotNull] CommandOption warnOutputNotAssigned)
		{
			return CompilerFlags.None
						| (oneCoreOption.HasValue() ? CompilerFlags.UseOnlyOneCore : 0)
						| (warnOutputNotAssigned.HasValue() ? CompilerFlags.WarnOutputNotAssigned : 0);
		}

		/// <summary>
		/// Splits the single value into type, name and semantic version, so "lib:Motor:1.2.0"
		/// becomes a Library project named Motor at 1.2.0. Without the option it returns
		/// Project.DefaultExecutable. Failures return (false, null, message) instead of throwing.
		/// </summary>
		private static (bool success, Project project, string error) GetProject([NotNull] CommandOption<string> compileToOption)
		{
			Project project;
			if (compileToOption.HasValue())
			{
				var values = compileToOption.Values[0].Split(":");
				// Values such as "app:A" or "app:A:1:2" are rejected here.
				if (values.Length != 3)
				{
					return (false, null,
						$"{compileToOption.LongName}: must contain exactly two `:`: {compileToOption.ParsedValue}");
				}

				// Type matching ignores case, so "APP" also maps to Executable.
				OutputType? outputType = values[0].ToLowerInvariant() switch
				{
					"app" => OutputType.Executable,
					"lib" => OutputType.Library,
					_ => null
				};

				if (outputType == null)
				{
					return (false, null,
						$"{compileToOption.LongName}: invalid output type '{values[0]}' in name : {compileToOption.ParsedValue}");
				}

				var name = values[1];
				// The name becomes the package file name, so characters that are invalid in file
				// names are rejected, and every offending one is listed.
				var invalidFileNameChars = name.Where(c => Path.GetInvalidFileNameChars().Contains(c)).ToArray();
				if (invalidFileNameChars.Any())
				{
					return (false, null,
						$"{compileToOption.LongName}: invalid character '{string.Join(',', invalidFileNameChars)}' in name : {compileToOption.ParsedValue}");
				}

				if (SemanticVersioning.Version.TryParse(values[2], out var ver))
				{
					project = new Project(name, ver, outputType.Value);
				}
				else
				{
					return (false, null, $"invalid semantic version: {values[2]}");
				}
			}
			else
			{
				project = Project.DefaultExecutable;
			}

			return (true, project, "ok");
		}

		/// <summary>
		/// ORs every --enable-feature value into one FeatureFlags value; names were already checked
		/// by the option's validator.
		/// </summary>
		private static (bool success, FeatureFlags featureFlags, string error) GetFeatureFlags(CommandOption<string> enableFeature)
		{
			var featureFlags = FeatureFlags.None;
			if (!enableFeature.HasValue())
			{
				return (true, featureFlags, null);
			}

			foreach (var feature in enableFeature.ParsedValues)
			{
				// A value TryParse rejects leaves parsedFlags at its default, so it adds nothing
				// to the result.
				Enum.TryParse(feature, out FeatureFlags parsedFlags);
				featureFlags |= parsedFlags;
			}

			return (true, featureFlags, null);
		}

		/// <summary>
		/// Searches the STC_PLUGIN_DIR location and the plugins folder beside the Program assembly
		/// for DLLs matching the pattern. After each load it checks that the plugin assembly's
		/// referenced files are signed with the expected certificate.
		/// </summary>
		internal static PluginLoader.PluginLoader.IBuilder<IBackendPlugin> ConfigurePluginLoader()
		{
			return PluginLoader.PluginLoader.CreateBuilder<IBackendPlugin>()
				.SearchingEnvVar(EnvironmentVarForPluginDir)
				.SearchingDirectory(DefaultPluginPath)
				.WithSearchPattern("*.CLI.BackendPlugin*.dll")
				.RunPostLoad(plugin => AxVerifier.CheckReferencedFilesAreSignedWithCorrectCertificate(plugin.GetType().Assembly));
		}

		/// <summary>
		/// Each --lib path is opened as a ZipLibrary with the integrity checksum function and
		/// registered in command-line order.
		/// </summary>
		private static void RegisterReferencedLibs([NotNull] DefaultLibraryProvider provider, [NotNull] CommandOption<string> libOption)
		{
			if (libOption.HasValue())
			{
				foreach (var libPath in libOption.ParsedValues)
				{
					var lib = new ZipLibrary(libPath, IntegrityCheck.CalculateChecksumAsByteArray);
					provider.RegisterLibrary(lib);
				}
			}
		}

		private static IInputProvider CreateFolderInputProvider(string inputFolder, ILogger appLogger) => new FolderInputProvider(inputFolder, appLogger);

		/// <summary>
		/// Logs and returns null when any input folder equals the output or obj directory, which
		/// RunCompiler treats as failure. Otherwise writes go to the obj directory, not the output
		/// directory.
		/// </summary>
		private static IOutputProvider GetOutputProvider(
			[NotNull] IEnumerable<string> inputArgs,
			[NotNull] string outputDirectory,
			[NotNull] string intermediateObjectDirectory,
			[NotNull] ILogger appLogger)
		{
			if (inputArgs.Any(inputArg => PathUtils.AreDirectoriesEqual(inputArg, outputDirectory) || PathUtils.AreDirectoriesEqual(inputArg, intermediateObjectDirectory)))
			{
				appLogger.LogError("Input and Output folder must not be identical.");
				return null;
			}

			return new FolderOutputProvider(intermediateObjectDirectory, appLogger);
		}

		/// <summary>
		/// Console logging keeps only messages at or above logLevel; the caller owns the returned
		/// provider and its disposal.
		/// </summary>
		internal static ServiceProvider CreateServiceProvider(LogLevel logLevel)
			=> new ServiceCollection()
				.AddLogging(l => l.AddConsole().AddFilter(a => a >= logLevel))
				.BuildServiceProvider();
	}
}
