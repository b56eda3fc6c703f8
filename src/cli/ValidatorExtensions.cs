/*
 * Adds two option validators to the command-line library's fluent validation builder. One accepts
 * a path unless it names an existing file with a different extension. The other accepts a feature
 * flag only if the text parses to FeatureFlags and Features allows that flag for the current build
 * kind. Both handle options only: their argument overloads throw NotSupportedException.
 */
using JetBrains.Annotations;
using McMaster.Extensions.CommandLineUtils;
using McMaster.Extensions.CommandLineUtils.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using AX.ST.Semantic;

namespace AX.ST.Compiler.CLI
{
    internal static class ValidatorExtensions
    {
        [NotNull]
        public static IValidationBuilder IfExistingFileThenHasExtension([NotNull] this IValidationBuilder builder, [NotNull] string extension)
        {
            builder.Use(new ExistingDirectoryOrFileExtensionValidator(extension));
            return builder;
        }

        private class ExistingDirectoryOrFileExtensionValidator : IValidator
        {
            public ExistingDirectoryOrFileExtensionValidator(string extension)
            {
                Extension = extension;
            }

            private string Extension { get; }

            public ValidationResult GetValidationResult(CommandOption option, ValidationContext context)
            {
                string filename = option.Value();
                // Directories and paths that do not exist pass; only existing files have their
                // extension checked.
                if (File.Exists(filename))
                {
                    string fileExtension = Path.GetExtension(filename);
                    // Path.GetExtension keeps the leading dot and the comparison ignores case, so
                    // with extension ".zip" a file named pkg.ZIP passes, while pkg.tar fails with
                    // "Unsupported package format: .tar".
                    if (!StringComparer.OrdinalIgnoreCase.Equals(fileExtension, Extension))
                    {
                        return new ValidationResult("Unsupported package format: " + fileExtension);
                    }
                }

                return ValidationResult.Success;
            }

            public ValidationResult GetValidationResult(CommandArgument argument, ValidationContext context)
            {
                throw new NotSupportedException();
            }
        }

        [NotNull]
        public static IValidationBuilder CheckFlagIsSupported([NotNull] this IValidationBuilder builder, bool isPublicBuild)
        {
            builder.Use(new SupportedFeatureFlagValidator(isPublicBuild));
            return builder;
        }

        private class SupportedFeatureFlagValidator : IValidator
        {
            private readonly bool isPublicBuild;

            public SupportedFeatureFlagValidator(bool isPublicBuild)
            {
                this.isPublicBuild = isPublicBuild;
            }

            public ValidationResult GetValidationResult(CommandOption option, ValidationContext context)
            {
                // only validate if option is set
                if (!option.HasValue())
                {
                    // An option that was not given counts as valid, so the flag stays optional.
                    return ValidationResult.Success;
                }

                // if it is not a public version, all flags are supported
                var flagStr = option.Value();

                // Parsing ignores case. In a public build a flag listed in
                // Features.InternalFeatures is rejected even though it parses; in other builds
                // every parsed flag passes.
                if (Enum.TryParse(flagStr, true, out FeatureFlags flag) && Features.IsAvailable(flag, isPublicBuild))
                {
                    return ValidationResult.Success;
                }

                return new ValidationResult("unsupported feature flag: " + flagStr);
            }

            public ValidationResult GetValidationResult(CommandArgument argument, ValidationContext context)
            {
                throw new NotSupportedException();
            }
        }
    }
}
