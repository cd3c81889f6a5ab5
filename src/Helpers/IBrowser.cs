using System;

namespace GitHub.Helpers
{
    public interface IBrowser
    {
        void OpenUrl(Uri url);
    }
}
