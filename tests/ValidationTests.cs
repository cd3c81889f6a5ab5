/*
 * Exercises two validation styles. ReactivePropertyValidator chains rules over an observed
 * property and reports the message of the first failing rule, re-checking as the property changes.
 * ReactiveValidatableObject reads attributes on its properties and returns each property's error
 * through its string indexer, with IsValid true only when none fails. ValidateIf makes one
 * property's check depend on another property's value.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using GitHub.Validation;
using ReactiveUI;
using Xunit;

namespace GitHub.Tests
{
    // Add a local repository and the options: paths are checked rule by rule as they are typed,
    // and the options' path attributes check what their named arguments ask for.
    public class ValidationTests
    {
        /// <summary>
        /// A bare ReactiveObject whose FullPath change notifications feed both validators.
        /// </summary>
        class PathForm : ReactiveObject
        {
            string fullPath;
            public string FullPath
            {
                get { return fullPath; }
                set { this.RaiseAndSetIfChanged(ref fullPath, value); }
            }
        }

        class OptionsForm : ReactiveValidatableObject
        {
            public OptionsForm() : base(null) { }

            string storageDirectory;
            /// <summary>
            /// RequireRootedPath rejects relative paths such as "Projects".
            /// </summary>
            [Directory(RequireRootedPath = true)]
            public string StorageDirectory
            {
                get { return storageDirectory; }
                set { this.RaiseAndSetIfChanged(ref storageDirectory, value); }
            }

            bool isCustomShellSelected;
            public bool IsCustomShellSelected
            {
                get { return isCustomShellSelected; }
                set { this.RaiseAndSetIfChanged(ref isCustomShellSelected, value); }
            }

            string customShellPathToExe;
            /// <summary>
            /// ValidateIf names the bool property that switches the existence check on; while it is
            /// false, this path is not reported.
            /// </summary>
            [File(RequireExistence = true)]
            [ValidateIf("IsCustomShellSelected")]
            public string CustomShellPathToExe
            {
                get { return customShellPathToExe; }
                set { this.RaiseAndSetIfChanged(ref customShellPathToExe, value); }
            }
        }

        [Fact]
        public void APathIsCheckedRuleByRuleAndTheFirstFailingRuleGivesTheMessage()
        {
            var form = new PathForm();
            // Empty values are filtered out before the rules, so the initial null never reaches
            // them. This validator stays not valid without displaying an error until text is
            // typed.
            var validator = ReactivePropertyValidator.ForObservable(form.WhenAny(x => x.FullPath, x => x.Value).Where(x => !string.IsNullOrEmpty(x)))
                .IfTrue(x => x.Length > 200, "Path too long")
                .IfContainsInvalidPathChars("Path contains invalid characters")
                .IfPathNotRooted("Please enter a valid path");
            // Built from the property directly, so the empty starting value is checked and fails
            // IfNullOrEmpty.
            var exists = ReactivePropertyValidator.For(form, x => x.FullPath)
                .IfNullOrEmpty("Please enter a path")
                .DirectoryExists("This directory does not exist.");

            Assert.False(validator.ValidationResult.IsValid);
            Assert.False(validator.ValidationResult.DisplayValidationError);
            Assert.Equal("Please enter a path", exists.ValidationResult.Message);

            // A relative path passes the length and character rules but fails the rooted rule, and
            // now the error is displayed.
            form.FullPath = "some/folder";
            Assert.False(validator.ValidationResult.IsValid);
            Assert.True(validator.ValidationResult.DisplayValidationError);
            Assert.Equal("Please enter a valid path", validator.ValidationResult.Message);

            // Example: 250 characters exceeds the 200 limit. The length rule comes first in the
            // chain, so its message wins even though the path is also not rooted.
            form.FullPath = new string('a', 250);
            Assert.Equal("Path too long", validator.ValidationResult.Message);

            // A rooted path to a directory that does not exist passes the first validator but
            // fails DirectoryExists.
            form.FullPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.True(validator.ValidationResult.IsValid);
            Assert.Equal("This directory does not exist.", exists.ValidationResult.Message);

            form.FullPath = Path.GetTempPath();
            Assert.True(exists.ValidationResult.IsValid);

            // Resetting returns the validator to its starting state: not valid and no error
            // displayed.
            validator.ResetAsync().Wait();
            Assert.False(validator.ValidationResult.IsValid);
            Assert.False(validator.ValidationResult.DisplayValidationError);
        }

        [Fact]
        public void StorageDirectoryMustBeRootedAndACustomShellMustExistOnlyWhileSelected()
        {
            var existingFile = Path.GetTempFileName();
            try
            {
                // The missing file path is not reported because the custom shell is not selected,
                // so only the relative storage directory fails.
                var form = new OptionsForm { StorageDirectory = "Projects", CustomShellPathToExe = existingFile + ".missing" };

                Assert.NotNull(form["StorageDirectory"]);
                Assert.Null(form["CustomShellPathToExe"]);
                Assert.False(form.IsValid);

                // The temp path is rooted, which makes every property valid.
                form.StorageDirectory = Path.GetTempPath();
                Assert.True(form.IsValid);

                form.IsCustomShellSelected = true;
                Assert.Equal("The file does not exist", form["CustomShellPathToExe"]);
                Assert.False(form.IsValid);

                form.CustomShellPathToExe = existingFile;
                Assert.Null(form["CustomShellPathToExe"]);
                Assert.True(form.IsValid);
            }
            finally
            {
                // GetTempFileName creates a real empty file, so it is deleted even when an
                // assertion fails.
                File.Delete(existingFile);
            }
        }
    }
}
