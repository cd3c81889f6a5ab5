using System;
using System.Windows.Media.Imaging;

namespace GitHub.UI
{
    /// <summary>
    /// One completion: Name (with Description and an Image, which may yield null) is shown in
    /// the list, and prefix + Name + suffix (e.g. "@" + login, or ":" + emoji name + ":") is
    /// inserted when it is chosen.
    /// </summary>
    public class AutoCompleteSuggestion
    {
        readonly string prefix;
        readonly string suffix;

        public AutoCompleteSuggestion(string name, string description, IObservable<BitmapSource> image, string prefix, string suffix)
        {
            Name = name;
            Description = description;
            Image = image;
            this.prefix = prefix;
            this.suffix = suffix;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public IObservable<BitmapSource> Image { get; private set; }

        /// <summary>
        /// The text inserted when this suggestion is chosen.
        /// </summary>
        public override string ToString()
        {
            return prefix + Name + suffix;
        }
    }
}
