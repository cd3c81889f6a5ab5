using System;

namespace GitHub.Validation
{
    /// <summary>
    /// The other validation attributes of the property apply only while the named boolean
    /// property of the same object is true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ValidateIfAttribute : Attribute
    {
        public ValidateIfAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }

        public bool ShouldValidate(object instance)
        {
            var property = instance.GetType().GetProperty(PropertyName);
            return property != null && Equals(property.GetValue(instance, null), true);
        }
    }
}
