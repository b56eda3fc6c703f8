/*
 * Writes compiler diagnostics to an IConsole, one coloured line each, in the form "[Error]:
 * file:line:column message", then up to five related locations under a "See:" line. The severity
 * colour set for the tag also covers the file name. The position is drawn in white and the colour
 * is then reset, so the message text and later lines use the console default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AX.Text;
using AX.Text.Diagnostics;
using JetBrains.Annotations;
using McMaster.Extensions.CommandLineUtils;

namespace AX.ST.Compiler.CLI.Logging
{
    internal sealed class DiagLogger : IDiagLogger
    {
        [NotNull]
        private static readonly string MessagePadding = string.Empty;

        [NotNull]
        private const string LogLevelPadding = ": ";

        [NotNull]
        private const string RelatedMessagePadding = "    ";
        private const ConsoleColor PositionColor = ConsoleColor.White;

        [NotNull]
        private IConsole Console { get; }

        public DiagLogger([NotNull] IConsole console)
        {
            Console = console;
        }

        public void Log(Diagnostic diagnostic)
        {
            LogPrimaryMessage(diagnostic);

            // With no related entries, no "See:" line is written.
            if (diagnostic.RelatedInformation.Count > 0)
            {
                LogRelatedMessages(diagnostic.RelatedInformation);
            }
        }

        private void LogPrimaryMessage(Diagnostic diagnostic)
        {
            // Both lookups throw ArgumentOutOfRangeException for an unknown severity; the colour
            // lookup runs first, so nothing is written in that case.
            var severityColor = GetConsoleColor(diagnostic.Severity);
            Console.ForegroundColor = severityColor;

            var severity = GetSeverityString(diagnostic.Severity);
            Console.Write($"[{severity}]{LogLevelPadding}");

            LogMessage(diagnostic.Location, diagnostic.Message);
        }

        private void LogRelatedMessages([NotNull] IEnumerable<DiagnosticRelatedInformation> relatedInformation)
        {
            Console.WriteLine("See:");
            // Take(5) caps the list; a sixth entry and any after it are dropped.
            foreach (var diag in relatedInformation.Take(5))
            {
                Console.Write(RelatedMessagePadding);
                LogMessage(diag.Location, diag.Message);
            }
        }

        private void LogMessage(Location location, string message)
        {
            (string file, string pos, string msg) = location switch
                {
                    SourceLocation srcLoc => (srcLoc.SourceText.Filename,
                        $"{srcLoc.GetLineSpan().StartLinePosition.Line + 1}:{srcLoc.GetLineSpan().StartLinePosition.Character + 1}",
                        message),
                    _ => (null, string.Empty, message),
                };

            if (file != null)
            {
                Console.Write($"{file}:");
            }

            Console.ForegroundColor = PositionColor;
            Console.Write($"{pos} ");
            Console.ResetColor();

            Console.Write(MessagePadding);
            Console.WriteLine(msg);
        }

        private static string GetSeverityString(DiagnosticSeverity severity) =>
            severity switch
            {
                DiagnosticSeverity.Hidden => "Hint",
                DiagnosticSeverity.Information => "Info",
                DiagnosticSeverity.Warning => "Warn",
                DiagnosticSeverity.Error => "Error",
                _ => throw new ArgumentOutOfRangeException(nameof(severity)),
            };

        private static ConsoleColor GetConsoleColor(DiagnosticSeverity severity) =>
            severity switch
            {
                DiagnosticSeverity.Hidden => ConsoleColor.Gray,
                DiagnosticSeverity.Information => ConsoleColor.Blue,
                DiagnosticSeverity.Warning => ConsoleColor.Yellow,
                DiagnosticSeverity.Error => ConsoleColor.Red,
                _ => throw new ArgumentOutOfRangeException(nameof(severity)),
            };
    }
}
