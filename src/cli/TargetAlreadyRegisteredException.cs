/*
 * Thrown by StCompilerPluginContext when a target id is registered twice; the message names that
 * id.
 */
using System;

namespace AX.ST.Compiler.CLI
{
    internal sealed class TargetAlreadyRegisteredException : Exception
    {
        public TargetAlreadyRegisteredException(string targetName) : base($"target already registered: {targetName}")
        {
            // Just use base constructor logic
        }
    }
}
