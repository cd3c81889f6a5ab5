/*
 * Sample IBrowser whose OpenUrl ignores the given URI and does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GitHub.Helpers;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class BrowserDesigner : IBrowser
    {
        public void OpenUrl(Uri url)
        {
        }
    }
}
