using System;
using System.ComponentModel.DataAnnotations;

namespace GitHub.Validation
{
    /// <summary>
    /// The value must be an absolute URL. An empty value passes; Required reports that.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UriAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var text = value as string;
            Uri uri;
            if (String.IsNullOrEmpty(text) || Uri.TryCreate(text, UriKind.Absolute, out uri))
                return ValidationResult.Success;

            return ObjectValidation.Failure(this, "Please enter a valid URL", validationContext);
        }
    }
}
