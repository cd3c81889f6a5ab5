using System;

namespace GitHub.Models
{
    /// <summary>
    /// One entry offered while typing (an @mention or an :emoji:): its name, an optional
    /// description and the address of its image.
    /// </summary>
    public class SuggestionItem
    {
        public SuggestionItem(string name, Uri iconKey)
            : this(name, null, iconKey)
        {
        }

        public SuggestionItem(string name, string description, Uri iconKey)
        {
            Ensure.ArgumentNotNullOrEmptyString(name, nameof(name));

            Name = name;
            Description = description;
            IconKey = iconKey;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public Uri IconKey { get; private set; }
    }
}
