/*
 * Exception whose message names an analyzer type already registered.
 */
using System;

namespace AX.ST.Compiler.CLI;

internal sealed class AnalyzerAlreadyRegisteredException : Exception
{
   public AnalyzerAlreadyRegisteredException(string typeName)
      : base($"analyzer already registered: {typeName}")
   {
   }
}
