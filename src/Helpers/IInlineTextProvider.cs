using System;
using GitHub.Models;

namespace GitHub.Helpers
{
    // This class combines the translation and caching of emoji, issue & repository links
    // into one over arching thing, as the caching semantics are all identical.
    public interface IInlineTextProvider
    {
        /// <summary>
        /// translateLinks defaults to true. Pass false to skip link translation.
        /// </summary>
        IObservable<InlineModel[]> Translate(string input, bool translateLinks = true);
    }
}
