/*
 * A view model for one software license entry, holding a name, the license text and two optional
 * links: a GitHub page and a project website. Each link has a command that opens it through the
 * injected browser, and the command can run only while its URL is non-null. The constructor also
 * derives read-only properties from the two URLs, a readable title for the project link and two
 * flags that show or hide its buttons. These values recompute whenever GitHubUrl or ProjectUrl
 * changes.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using GitHub.Helpers;
using ReactiveUI;
using GitHub.UI;
using GitHub.Models;
using System.ComponentModel.Composition;
using System.ComponentModel;
using Octokit;
using System.Reactive.Linq;
using System.Windows;
using GitHub.Services;
using NLog;

namespace GitHub.ViewModels
{
    public class SoftwareLicenseViewModel : ReactiveObject, ISoftwareLicenseViewModel
    {
        string name;
        Uri gitHubUrl;
        Uri projectUrl;
        /// <summary>
        /// Output properties that have no setters; the constructor feeds them from observables on
        /// GitHubUrl and ProjectUrl.
        /// </summary>
        readonly ObservableAsPropertyHelper<string> projectUrlTitle;
        readonly ObservableAsPropertyHelper<bool> showOpenGitHubButton;
        readonly ObservableAsPropertyHelper<bool> showOpenWebsiteButton;
        string license;

        public string Name
        {
            get { return name; }
            set { this.RaiseAndSetIfChanged(ref name, value); }
        }

        public Uri GitHubUrl
        {
            get { return gitHubUrl; }
            set { this.RaiseAndSetIfChanged(ref gitHubUrl, value); }
        }

        public Uri ProjectUrl
        {
            get { return projectUrl; }
            set { this.RaiseAndSetIfChanged(ref projectUrl, value); }
        }

        public string ProjectUrlTitle { get { return projectUrlTitle.Value; } }

        public bool ShowOpenGitHubButton { get { return showOpenGitHubButton.Value; } }
        public bool ShowOpenWebsiteButton { get { return showOpenWebsiteButton.Value; } }

        public string License { get { return license; } set { this.RaiseAndSetIfChanged(ref license, value); } }

        /// <summary>
        /// This command opens the GitHubUrl property value
        /// </summary>
        public ReactiveCommand<object> OpenProjectGitHubPageCommand { get; private set; }

        /// <summary>
        /// This command opens the ProjectUrl property value.
        /// </summary>
        public ReactiveCommand<object> OpenProjectWebsiteCommand { get; private set; }

        public SoftwareLicenseViewModel(IBrowser browser)
        {
            // Checked first because both command subscriptions capture the browser.
            Ensure.ArgumentNotNull(browser, "browser");

            //Wire up the commands
            OpenProjectGitHubPageCommand = ReactiveCommand.Create(
                this.WhenAny(x => x.GitHubUrl, x => x.Value != null));
            // The handler reads GitHubUrl when it runs, so it opens the URL current at that time
            // and not the one present at construction.
            OpenProjectGitHubPageCommand.Subscribe(_ =>
                browser.OpenUrl(GitHubUrl));


            OpenProjectWebsiteCommand = ReactiveCommand.Create(
                this.WhenAny(x => x.ProjectUrl, x => x.Value != null));
            OpenProjectWebsiteCommand.Subscribe(_ =>
                browser.OpenUrl(ProjectUrl));

            // Each ProjectUrl change goes through GetFriendlyUrlTitle, so setting it to null makes
            // the title an empty string.
            projectUrlTitle = this.WhenAny(x => x.ProjectUrl, x => x.Value)
                .Select(x => GetFriendlyUrlTitle(x))
                .ToProperty(this, x => x.ProjectUrlTitle);

            showOpenGitHubButton = this.WhenAny(x => x.GitHubUrl, x => x.Value)
                .Select(x => x != null)
                .ToProperty(this, x => x.ShowOpenGitHubButton, false);

            showOpenWebsiteButton = this.WhenAny(x => x.ProjectUrl, x => x.Value)
                .Select(x => x != null)
                .ToProperty(this, x => x.ShowOpenWebsiteButton, false);
        }

        /// <summary>
        /// Builds a title from the host plus the unescaped path, with no scheme, port, query or
        /// fragment; a root path gives only the host.
        /// </summary>
        static string GetFriendlyUrlTitle(Uri u)
        {
            if (u == null)
                return "";

            if (u.AbsolutePath == "/")
                return u.Host;

            return u.GetComponents(UriComponents.Host | UriComponents.Path, UriFormat.Unescaped);
        }
    }
}
