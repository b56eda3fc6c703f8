/*
 * Collects an application logger, a diagnostic logger and compiler settings through chained
 * setters, then passes all three to STCompiler.Compile in one call and returns its output. Call
 * the With methods before PerformCompile; any skipped one leaves its property null.
 */
using Microsoft.Extensions.Logging;

using AX.ST.Semantic.SemAnalyzer;
using AX.ST.Compiler.Core.IoChannel;
using AX.ST.Compiler.Core.SemData;

namespace AX.ST.Compiler.CLI;
/// <summary>Mediates interface for utilities</summary>
internal sealed class CompilerDriver
{
   public CompilerDriver() {}

   private ILogger Logger { get; set; }
   private IDiagLogger DiagLogger { get; set; }
   private CompilerSettings CompilerSettings { get; set; }

   /// <summary>
   /// Returns this so the three setters chain in any order.
   /// </summary>
   internal CompilerDriver WithAppLogger(ILogger logger)
   {
      Logger = logger;
      return this;
   }

   internal CompilerDriver WithDiagLogger(IDiagLogger diagLogger)
   {
      DiagLogger = diagLogger;
      return this;
   }

   internal CompilerDriver WithCompilerSettings(CompilerSettings compilerSettings)
   {
      CompilerSettings = compilerSettings;
      return this;
   }

   /// <summary>
   /// Entry point to perform compilation in one method
   /// </summary>
   internal CompileContextOutput PerformCompile()
   {
      return STCompiler.Compile(Logger, DiagLogger, CompilerSettings);
   }
}
