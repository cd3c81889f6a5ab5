/*
 * Publish form for design time: the constructor names the repository, gives it a description,
 * lists one AccountDesigner and selects it, and turns on the paid-plan upgrade warning.
 */
using System.Diagnostics.CodeAnalysis;
using GitHub.Models;
using GitHub.Validation;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.SampleData
{
    /// <summary>
    /// Publishing "my-repo" to one free user account; the validator and commands stay null.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PublishToHostViewModelDesigner : ReactiveObject, IPublishToHostViewModel
    {
        public PublishToHostViewModelDesigner()
        {
            RepositoryName = "my-repo";
            // Set to the same text by hand; nothing here derives it from RepositoryName, so
            // changing one leaves the other unchanged.
            SafeRepositoryName = "my-repo";
            Description = "A repository to publish";
            Accounts = new ReactiveList<IAccount> { new AccountDesigner("sample-user") };
            // The selected account is the very object in the list, so it matches the list's only
            // entry.
            SelectedAccount = Accounts[0];
            // This agrees with the account's IsOnFreePlan only because both are set here; nothing
            // ties the flag to the account.
            ShowUpgradeToPaidPlanWarning = true;
        }

        public string RepositoryName { get; set; }
        public string SafeRepositoryName { get; set; }
        public bool ShowRepositoryNameWarning { get; set; }
        public string RepositoryNameWarningText { get; set; }
        public ReactivePropertyValidator<string> RepositoryNameValidator { get; set; }
        public string Description { get; set; }
        public ReactiveList<IAccount> Accounts { get; set; }
        public IAccount SelectedAccount { get; set; }
        public bool KeepPrivate { get; set; }
        public bool CanKeepPrivate { get; set; }
        public bool ShowUpgradeToPaidPlanWarning { get; set; }
        public bool ShowUpgradePlanWarning { get; set; }
        public bool IsPublishing { get; set; }
        public ReactiveCommand<System.Reactive.Unit> PublishRepository { get; set; }
        public ReactiveCommand<object> UpgradeAccountPlan { get; set; }
        public ReactiveCommand<object> Reset { get; set; }
    }
}
