/*
 * Sample publish popup that is visible, logged into GitHub and on the GitHub tab, with a
 * PublishToHostViewModelDesigner as the GitHub publish view model. The enterprise view model, both
 * login view models, the current branch, the Hide command and Location remain null.
 * CanPublishToRemote, IsLoggedIntoEnterprise and IsEnterpriseTabSelected remain false, so only the
 * GitHub side carries data.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Security;
using System.Windows;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Validation;
using Octokit;
using ReactiveUI;
using GitHub.Primitives;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class PublishToHostPopUpViewModelDesigner : ReactiveObject, IPublishToHostPopupViewModel
    {
        public PublishToHostPopUpViewModelDesigner()
        {
            PublishToGitHubViewModel = new PublishToHostViewModelDesigner();
            IsPopupVisible = true;
            IsLoggedIntoGitHub = true;
            // Nothing here keeps the two tab flags exclusive, so setting IsEnterpriseTabSelected
            // later leaves this one true as well.
            IsGitHubTabSelected = true;
        }
        public IPublishToHostViewModel PublishToGitHubViewModel { get; private set; }

        public IPublishToHostViewModel PublishToEnterpriseViewModel { get; private set; }

        public ILoginToGitHubForEnterpriseViewModel LogInToGitHubForEnterpriseViewModel { get; private set; }

        public ILoginToGitHubViewModel LogInToGitHubViewModel { get; private set; }

        public IOldBranchModel CurrentBranch { get; set; }

        public bool IsPopupVisible { get; set; }

        public bool CanPublishToRemote { get; private set; }

        public bool IsLoggedIntoGitHub { get; private set; }

        public bool IsLoggedIntoEnterprise { get; private set; }

        public bool IsGitHubTabSelected { get; set; }

        public bool IsEnterpriseTabSelected { get; set; }

        public ReactiveCommand<object> Hide { get; private set; }

        public Rect? Location { get; set; }
    }
}
