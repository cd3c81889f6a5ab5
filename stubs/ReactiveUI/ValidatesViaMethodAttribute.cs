// Stand-in for ReactiveUI's API as the program calls it: the validation attribute of its 4.x-era
// validated objects, which checks a property by calling the object's Is<Property>Valid method.
using System;
using System.ComponentModel.DataAnnotations;

namespace ReactiveUI.Xaml
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ValidatesViaMethodAttribute : ValidationAttribute
    {
        public bool AllowNull { get; set; }
        public bool AllowBlanks { get; set; }

        // A null value passes only with AllowNull, a blank string only with AllowBlanks; any
        // other value is handed to "bool Is<Property>Valid(value)" on the validated object.
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null)
                return AllowNull ? ValidationResult.Success : Failure(validationContext);

            var text = value as string;
            if (text != null && String.IsNullOrWhiteSpace(text))
                return AllowBlanks ? ValidationResult.Success : Failure(validationContext);

            var methodName = "Is" + validationContext.MemberName + "Valid";
            var method = validationContext.ObjectType.GetMethod(methodName, new[] { value.GetType() });
            return (bool)method.Invoke(validationContext.ObjectInstance, new[] { value })
                ? ValidationResult.Success
                : Failure(validationContext);
        }

        ValidationResult Failure(ValidationContext validationContext)
        {
            return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), new[] { validationContext.MemberName });
        }
    }
}
