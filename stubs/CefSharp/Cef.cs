// Stand-in for CefSharp's start-up, scheme and script-binding types (namespace CefSharp; CefSharp and its Chromium build
// are not served here). Both API generations that the program calls are here: Cef/CefSettings and the older
// CEF/Settings with scheme handlers. There is no browser engine: starting succeeds with nothing to start, and a
// registered scheme handler is never asked, since nothing is ever loaded.
using System;
using System.IO;

namespace CefSharp
{
    public class CefSettings
    {
    }

    public static class Cef
    {
        public static bool Initialize(CefSettings settings)
        {
            return true;
        }
    }

    public class Settings
    {
    }

    public static class CEF
    {
        public static bool Initialize(Settings settings)
        {
            return true;
        }

        public static void RegisterScheme(string schemeName, ISchemeHandlerFactory factory)
        {
        }
    }

    public interface IRequest
    {
    }

    public interface ISchemeHandler
    {
        bool ProcessRequest(IRequest request, ref string mimeType, ref Stream stream);
    }

    public interface ISchemeHandlerFactory
    {
        ISchemeHandler Create();
    }

    /// <summary>
    /// Keeps a member of an object handed to the page's script out of the script's reach.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class JavascriptIgnoreAttribute : Attribute
    {
    }
}
