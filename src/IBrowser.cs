using System;

namespace GitHub
{
    /// <summary>
    /// The user's web browser.
    /// </summary>
    public interface IBrowser
    {
        void OpenUrl(Uri url);
    }
}
