/*
 * Contract for publishing a repository to a host. It exposes a read-only name with a safe form and
 * a warning, a string validator, a settable description, a reactive account list with the chosen
 * account, and a private option with its availability. Plan upgrade warnings, a publishing flag
 * and the publish, upgrade and reset commands complete it.
 */
using System.ComponentModel;
using GitHub.Models;
using GitHub.Validation;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IPublishToHostViewModel : IReactiveObject
    {
        string RepositoryName { get; }
        string SafeRepositoryName { get; }
        bool ShowRepositoryNameWarning { get; }
        string RepositoryNameWarningText { get; }
        /// <summary>
        /// Typed with a string parameter, unlike the non-generic ReactivePropertyValidator used
        /// elsewhere in these view models.
        /// </summary>
        ReactivePropertyValidator<string> RepositoryNameValidator { get; }

        string Description { get; set; }

        ReactiveList<IAccount> Accounts { get;  }
        /// <summary>
        /// Read-only, so the choice is exposed but not set through this contract.
        /// </summary>
        IAccount SelectedAccount { get; }

        bool KeepPrivate { get; set; }
        bool CanKeepPrivate { get;  }

        bool ShowUpgradeToPaidPlanWarning { get; }
        bool ShowUpgradePlanWarning { get; }

        bool IsPublishing { get; }

        ReactiveCommand<System.Reactive.Unit> PublishRepository { get; }
        ReactiveCommand<object> UpgradeAccountPlan { get; }
        ReactiveCommand<object> Reset { get; }
    }
}
