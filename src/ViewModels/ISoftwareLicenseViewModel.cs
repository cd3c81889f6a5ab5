/*
 * Describes one software license entry: its name, license text, project and GitHub links, whether
 * each open-link button shows, and the commands that open those pages.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface ISoftwareLicenseViewModel
    {
        Uri GitHubUrl { get; set; }
        string License { get; set; }
        string Name { get; set; }
        Uri ProjectUrl { get; set; }
        string ProjectUrlTitle { get; }
        bool ShowOpenWebsiteButton { get; }
        bool ShowOpenGitHubButton { get; }
        ReactiveCommand<object> OpenProjectGitHubPageCommand { get; }
        ReactiveCommand<object> OpenProjectWebsiteCommand { get; }
    }
}
