using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace GitHub.Helpers
{
    /// <summary>
    /// Decorates default contract resolver to serialize properties that do not
    /// have a public setter, e.g.
    /// <example>
    /// <code>
    ///    public IList&lt;JsonField&gt; Fields {
    ///        get { return _fields; }
    ///        private set { _fields = value; }
    ///    }
    /// </code>
    /// </example>
    /// </summary>
    public class SerializeNonPublicPropertiesResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var jsonProperty = base.CreateProperty(member, memberSerialization);

            // Only properties the default resolver marked read-only are reconsidered.
            // GetSetMethod(true) also finds non-public setters, so those become writable. Fields
            // and get-only properties stay read-only.
            if (!jsonProperty.Writable)
            {
                var propertyInfo = member as PropertyInfo;
                if (propertyInfo != null)
                {
                    bool hasPrivateSetter = propertyInfo.GetSetMethod(true) != null;
                    jsonProperty.Writable = hasPrivateSetter;
                }
            }

            return jsonProperty;
        }
    }
}
