using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace GitHub.Validation
{
    /// <summary>
    /// Validates an object's properties by their DataAnnotations attributes, honouring
    /// ValidateIf. Used by the view models that report errors through IDataErrorInfo.
    /// </summary>
    public static class ObjectValidation
    {
        /// <summary>
        /// The first error message of the property, or null when it is valid.
        /// </summary>
        public static string GetError(object instance, string propertyName, IServiceProvider serviceProvider)
        {
            var property = instance.GetType().GetProperty(propertyName);
            return property == null ? null : GetError(instance, property, serviceProvider);
        }

        public static bool IsValid(object instance, IServiceProvider serviceProvider)
        {
            return instance.GetType().GetProperties()
                .All(p => GetError(instance, p, serviceProvider) == null);
        }

        static string GetError(object instance, PropertyInfo property, IServiceProvider serviceProvider)
        {
            if (!property.GetCustomAttributes<ValidationAttribute>().Any())
                return null;

            var validateIf = property.GetCustomAttribute<ValidateIfAttribute>();
            if (validateIf != null && !validateIf.ShouldValidate(instance))
                return null;

            var context = new ValidationContext(instance, serviceProvider, null) { MemberName = property.Name };
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(property.GetValue(instance, null), context, results);
            return results.Select(r => r.ErrorMessage).FirstOrDefault();
        }

        /// <summary>
        /// The attribute's own ErrorMessage when one is set, otherwise the given one.
        /// </summary>
        internal static ValidationResult Failure(ValidationAttribute attribute, string defaultMessage, ValidationContext validationContext)
        {
            var message = String.IsNullOrEmpty(attribute.ErrorMessage)
                ? defaultMessage
                : attribute.FormatErrorMessage(validationContext != null ? validationContext.DisplayName : null);
            return validationContext != null && validationContext.MemberName != null
                ? new ValidationResult(message, new[] { validationContext.MemberName })
                : new ValidationResult(message);
        }
    }
}
