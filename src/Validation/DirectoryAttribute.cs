using System;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace GitHub.Validation
{
    /// <summary>
    /// The value must be a usable directory path; with RequireRootedPath it must also be a full
    /// path (C:\Projects, not Projects). An empty value passes; Required reports that.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DirectoryAttribute : ValidationAttribute
    {
        public bool RequireRootedPath { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var path = value as string;
            if (String.IsNullOrEmpty(path))
                return ValidationResult.Success;

            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return ObjectValidation.Failure(this, "The path contains characters that are not allowed", validationContext);

            if (RequireRootedPath && !Path.IsPathRooted(path))
                return ObjectValidation.Failure(this, "Please enter a full path, including the drive", validationContext);

            return ValidationResult.Success;
        }
    }
}
