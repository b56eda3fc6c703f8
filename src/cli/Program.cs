/*
 * Entry point of the stc console tool: prints the banner and version, runs the verifier's startup
 * checks, then builds the command-line app and turns its outcome into an exit code. CallMain lets
 * callers inject loggers, a console and a forced public-build flag; Main reads these from static
 * properties, so they last until the next CallMain.
 */
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using AX.Verifier;

namespace AX.ST.Compiler.CLI
{
    internal static class Program
    {
        private static string Name => "stc";
        private static string Version => ThisAssembly.AssemblyFileVersion;

        private static ILogger OverrideAppLogger { get; set; }
        private static IDiagLogger OverrideDiagLogger { get; set; }

        private static IConsole OverrideConsole { get; set; }

        private static Func<bool> OverrideCheckIsPublicBuild { get; set; } = AxVerifier.CheckIsPublicBuild;

        internal static int CallMain(string[] args, ILogger appLogger, IDiagLogger diagLogger) =>
            CallMain(args, appLogger, diagLogger, null);

        internal static int CallMain(string[] args, ILogger appLogger, IDiagLogger diagLogger,
            IConsole console, bool? fakePublicVersion = null)
        {
            OverrideAppLogger = appLogger;
            OverrideDiagLogger = diagLogger;
            OverrideConsole = console;
            // Only true forces a public build; false and null both fall back to the configured
            // flag.
            OverrideCheckIsPublicBuild = fakePublicVersion == true
                ? () => true
                : AxVerifier.CheckIsPublicBuild;
            return Main(args);
        }

        // The stc is always used as a console command, so it needs a main.

        [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Is called by Application host.")]
        private static int Main(string[] args)
        {
            // This console is used only for the header lines; CLIApp.Create receives
            // OverrideConsole, which may be null.
            var console = OverrideConsole ?? PhysicalConsole.Singleton;

            if (!string.IsNullOrEmpty(CliConfiguration.PrerollMessage))
            {
                console.WriteLine(CliConfiguration.PrerollMessage);
            }

            console.WriteLine($"AX Structured Text (ST) compiler V{Version}.");

            // Runs after the header, so the banner is already shown; a failed check ends the
            // process here, before the app is created.
            AxVerifier.RunChecksOnStartup();

            var myApp = CLIApp.Create(OverrideConsole, OverrideAppLogger, OverrideDiagLogger, OverrideCheckIsPublicBuild);
            try
            {
                return myApp.Execute(args);
            }
            catch (CommandParsingException e)
            {
                // Parsing errors are handled by CLI (app-wide try/catch cannot be used because of OptionHelp)
                myApp.Error.WriteLine(e.Message);
                return int.MaxValue;
            }
            catch (Exception e)
            {
                // A fresh provider with console logging filtered to Error and above is built just
                // for this report, and both it and the factory are disposed on return. Parsing
                // errors and these errors both return int.MaxValue.
                using var serviceProvider = CreateServiceProvider(LogLevel.Error);
                using var loggerFactory = serviceProvider.GetService<ILoggerFactory>();
                var logger = loggerFactory.CreateLogger(Name);
                logger.LogError(e, e.Message);
                return int.MaxValue;
            }
        }

        private static ServiceProvider CreateServiceProvider(LogLevel logLevel)
        {
            return new ServiceCollection()
                .AddLogging(l => l.AddConsole().AddFilter(a => a >= logLevel))
                .BuildServiceProvider();
        }
    }
}
