/*
 * Popup for publishing the current branch to GitHub or an enterprise host. It holds a publish view
 * model and a login view model for each host, login state flags, tab selection flags, a hide
 * command and an optional screen position.
 */
using System.Windows;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IPublishToHostPopupViewModel : IReactiveObject
    {
        IPublishToHostViewModel PublishToGitHubViewModel { get; }
        IPublishToHostViewModel PublishToEnterpriseViewModel { get; }
        ILoginToGitHubForEnterpriseViewModel LogInToGitHubForEnterpriseViewModel { get; }
        ILoginToGitHubViewModel LogInToGitHubViewModel { get; }

        IOldBranchModel CurrentBranch { get; set; }
        bool IsPopupVisible { get;  set; }
        bool CanPublishToRemote { get; }
        bool IsLoggedIntoGitHub { get; }
        bool IsLoggedIntoEnterprise { get; }

        bool IsGitHubTabSelected { get; set; }
        bool IsEnterpriseTabSelected { get; set; }

        ReactiveCommand<object> Hide { get; }

        /// <summary>
        /// A nullable WPF Rect, so a position may be left unset.
        /// </summary>
        Rect? Location { get; set; }
    }
}
