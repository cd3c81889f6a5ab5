/*
 * Builds the fixed list of third-party software licenses shown on a modal screen and tracks which
 * entry is selected. The constructor fills the list through AddLicenses, which calls Add once per
 * library and then swaps in a copy sorted by name; the first sorted entry then becomes the
 * selection. Each entry is a SoftwareLicenseViewModel given the same injected browser, optional
 * repository and project URLs, and its text from LicenseTexts. MEF exports a single shared
 * instance, so the list is built once and the selection persists for the container's lifetime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using GitHub.data;
using GitHub.Extensions;
using GitHub.Helpers;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILicenseViewModel))]
    public class LicenseViewModel : ReactiveModalScreen, ILicenseViewModel
    {
        /// <summary>
        /// Handed to every SoftwareLicenseViewModel that Add creates.
        /// </summary>
        readonly IBrowser browser;
        ISoftwareLicenseViewModel _selectedLicense;

        /// <summary>
        /// Gets the list of licenses for the software the app uses
        /// </summary>
        public IList<ISoftwareLicenseViewModel> Licenses { get; private set; }

        /// <summary>
        /// Gets and sets the selected software license tab
        /// </summary>
        public ISoftwareLicenseViewModel SelectedLicense
        {
            get { return _selectedLicense; }
            // RaiseAndSetIfChanged raises a change notification only when the new value differs
            // from the stored one.
            set { this.RaiseAndSetIfChanged(ref _selectedLicense, value); }
        }

        [ImportingConstructor]
        public LicenseViewModel(IBrowser browser)
        {
            Ensure.ArgumentNotNull(browser, "browser");

            this.browser = browser;
            // Add appends to this list, so it must exist before AddLicenses runs.
            Licenses = new List<ISoftwareLicenseViewModel>();
            AddLicenses();
            // Must follow AddLicenses, because that method replaces Licenses with a sorted list.
            // With the default string ordering, "Akavache" sorts before "AvalonEdit" ('k' comes
            // before 'v'), so Akavache is selected first. Indexing assumes the list is not empty.
            SelectedLicense = Licenses[0];
        }

        /// <summary>
        /// Entries are added in arbitrary order; the sort at the end fixes the displayed order.
        /// </summary>
        void AddLicenses()
        {
            Add(
                "LibGit2Sharp",
                "https://github.com/libgit2/libgit2sharp/",
                "http://libgit2.github.com/",
                LicenseTexts.LibGit2Sharp);

            Add(
                "libgit2",
                "https://github.com/libgit2/libgit2/",
                "http://libgit2.github.com/",
                LicenseTexts.libgit2);

            Add(
                "ReactiveUI",
                "https://github.com/reactiveui/ReactiveUI",
                "http://www.reactiveui.net/",
                LicenseTexts.ReactiveUI);

            Add(
                "Reactive Extensions",
                null,
                "http://rx.codeplex.com/",
                LicenseTexts.ReactiveExtensions);

            Add(
                "Octokit.net",
                "https://github.com/octokit/octokit.net",
                "http://octokit.github.io/",
                LicenseTexts.Octokit);

            Add(
                "Akavache",
                "https://github.com/akavache/Akavache",
                null,
                LicenseTexts.Akavache);

            Add(
                "JSON.NET",
                "https://github.com/JamesNK/Newtonsoft.Json",
                "http://james.newtonking.com/json",
                LicenseTexts.JsonNet);

            Add(
                "DotNetZip",
                null,
                "http://dotnetzip.codeplex.com/",
                LicenseTexts.DotNetZip);

            Add(
                "msysgit",
                "https://github.com/msysgit/msysgit",
                "http://msysgit.github.io/",
                LicenseTexts.msysgit);

            Add(
                "Posh-Git",
                "https://github.com/dahlbyk/posh-git",
                null,
                LicenseTexts.PoshGit);

            Add(
                "Caliburn.Micro",
                "https://github.com/BlueSpire/Caliburn.Micro",
                null,
                LicenseTexts.CaliburnMicro);

            Add(
                "NLOG",
                "https://github.com/nlog/NLog/",
                "http://nlog-project.org/",
                LicenseTexts.NLOG);

            Add(
                "Moq",
                "https://github.com/Moq/moq4",
                null,
                LicenseTexts.Moq);

            // Reuses the Moq license text.
            Add(
                "Moq Contrib",
                null,
                "http://moqcontrib.codeplex.com/",
                LicenseTexts.Moq);

            Add(
                "xUnit.net",
                "https://github.com/xunit/xunit/",
                "http://xunit.github.io",
                LicenseTexts.xUnit);

            Add(
                "AvalonEdit",
                "https://github.com/icsharpcode/AvalonEdit",
                "http://avalonedit.net/",
                LicenseTexts.AvalonEdit);

            Add(
                "WPF Toolkit",
                null,
                "http://wpf.codeplex.com/",
                LicenseTexts.WPFToolkit);

            Add(
                "CEF",
                "https://bitbucket.org/chromiumembedded/cef",
                null,
                LicenseTexts.CEF);

            Add(
                "CEFSharp",
                "https://github.com/CefSharp/CefSharp",
                null,
                LicenseTexts.CefSharp);

            // OrderBy uses the default culture-aware string comparer, so mixed-case names such as
            // "libgit2" and "msysgit" sort among the capitalised ones rather than after them.
            Licenses = Licenses.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Either URL may be null to mean the project has no such page; name and license are
        /// required.
        /// </summary>
        void Add(string name, string gitHubUrl, string projectUrl, string license)
        {
            Ensure.ArgumentNotNull(name, "name");
            Ensure.ArgumentNotNull(license, "license");

            var l = new SoftwareLicenseViewModel(browser);

            l.Name = name;

            // A null URL leaves the property at its default, while a malformed one makes the Uri
            // constructor throw UriFormatException.
            if (gitHubUrl != null)
            {
                l.GitHubUrl = new Uri(gitHubUrl);
            }

            if (projectUrl != null)
            {
                l.ProjectUrl = new Uri(projectUrl);
            }

            l.License = license;

            Licenses.Add(l);
        }
    }
}
