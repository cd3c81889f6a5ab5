/*
 * Initializes the CefSharp browser in a static constructor, so it runs once. It serves a "readme"
 * URL scheme from the last readme tuple published on the ReactiveUI message bus. The empty
 * EnsureCefInitialized exists so callers can force that constructor to run.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Packaging;
using System.Runtime.CompilerServices;
using CefSharp;
using ReactiveUI;
using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace GitHub.Helpers
{
    public static class CefInitializer
    {
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "CEF is responsible for disposing settings")]
        static CefInitializer()
        {
            CEF.Initialize(new Settings());
            // Shared by the subscription and the scheme handler, so every request gets the most
            // recently published tuple, or null before any has been published.
            Tuple<string, Stream> currentReadme = null;
            MessageBus.Current.Listen<Tuple<string, Stream>>("readme").Subscribe(x => currentReadme = x);

            CEF.RegisterScheme("readme", new FuncSchemeHandler(rq => currentReadme));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnsureCefInitialized()
        {
           
        }
    }
   
}
