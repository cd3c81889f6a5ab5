using System;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace GitHub.Validation
{
    /// <summary>
    /// The value must be a usable file path; with RequireExistence the file must also exist. An
    /// empty value passes; Required reports that.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FileAttribute : ValidationAttribute
    {
        public bool RequireExistence { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var path = value as string;
            if (String.IsNullOrEmpty(path))
                return ValidationResult.Success;

            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return ObjectValidation.Failure(this, "The path contains characters that are not allowed", validationContext);

            if (RequireExistence && !File.Exists(path))
                return ObjectValidation.Failure(this, "The file does not exist", validationContext);

            return ValidationResult.Success;
        }
    }
}
