using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Validation;
using NLog;
using Octokit;
using ReactiveUI;

namespace GitHub.ViewModels
{
    // Made per repository and host by PublishToHostFactory, so it is no (shared) part of the container.
    public class PublishToHostViewModel : ReactiveObject, IPublishToHostViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly IRepositoryViewModel localRepository;
        readonly IRepositoryHost repositoryHost;
        readonly IBrowser browser;
        
        string repositoryName;
        readonly ObservableAsPropertyHelper<string> repositoryNameWarningText;
        readonly ObservableAsPropertyHelper<string> safeRepositoryName;
        readonly ObservableAsPropertyHelper<bool> showSafeRepositoryNameWarning;

        string description;
        bool keepPrivate;
        readonly ObservableAsPropertyHelper<bool> isPublishing;
        readonly ObservableAsPropertyHelper<bool> canKeepPrivate;
        readonly ObservableAsPropertyHelper<bool> showUpgradeToPaidPlanWarning;
        readonly ObservableAsPropertyHelper<bool> showUpgradePlanWarning;
        ReactiveList<IAccount> accounts;
        IAccount selectedAccount;

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        [ImportingConstructor]
        public PublishToHostViewModel(IRepositoryViewModel repositoryVm, IRepositoryHost host, IBrowser aBrowser)
        {
            Ensure.ArgumentNotNull(repositoryVm, "repositoryVm");
            Ensure.ArgumentNotNull(host, "host");
            Ensure.ArgumentNotNull(aBrowser, "aBrowser");

            localRepository = repositoryVm;
            repositoryHost = host;
            browser = aBrowser;

            var repoNameChanged = this.WhenAny(x => x.RepositoryName, x => x.Value).WhereNotNull();
            RepositoryNameValidator = ReactivePropertyValidator.ForObservable(repoNameChanged)
                        .IfNullOrEmpty("Please enter a repository name")
                        .IfTrue(x => x.Length > 100,
                                "Repository name must be fewer than 100 characters");

            safeRepositoryName = this.WhenAny(x => x.RepositoryName, x => x.Value)
                .Select(x => x != null ? GitClient.GetSafeRepositoryName(x) : string.Empty)
                .ToProperty(this, x => x.SafeRepositoryName);

            showSafeRepositoryNameWarning = this.WhenAny(x => x.RepositoryName, x => x.SafeRepositoryName, (x,y) => 
                    new { repoName = x.Value, safeName = y.Value })
                .Select(x => x.repoName != x.safeName)
                .ToProperty(this, x => x.ShowRepositoryNameWarning, false);

            repositoryNameWarningText = this.WhenAny(x => x.ShowRepositoryNameWarning, x => x.SafeRepositoryName,
                    (show, name) => new { show = show.Value, name = name.Value })
                .Where(x => x.show)
                .Select(x => string.Format(CultureInfo.CurrentCulture,
                    "Will be published as {0}", x.name))
                .ToProperty(this, x => x.RepositoryNameWarningText);

            showUpgradeToPaidPlanWarning = this.WhenAny(x => x.SelectedAccount.IsOnFreePlan, y => y.SelectedAccount.IsEnterprise, 
                (isOnFreePlan, isEnterprise) => 
                isOnFreePlan.Value && !isEnterprise.Value)
                .ToProperty(this, x => x.ShowUpgradeToPaidPlanWarning, false);

            showUpgradePlanWarning = this.WhenAny(x => x.SelectedAccount.HasMaximumPrivateRepositories, 
                x => x.SelectedAccount.IsOnFreePlan, x => x.SelectedAccount.IsEnterprise, x => x.SelectedAccount.HasUnlimitedPrivateRepositories, 
                (hasMaxPrivateRepos, isOnFreePlan, isEnterprise, hasUnlimited) => hasMaxPrivateRepos.Value && !isOnFreePlan.Value && 
                !isEnterprise.Value && !hasUnlimited.Value)
                .ToProperty(this, x => x.ShowUpgradePlanWarning, false);

            var canPublish = this.WhenAny(x => x.RepositoryNameValidator.ValidationResult.IsValid, x => x.SelectedAccount,
                (x, y) => x.Value && y.Value != null);

            PublishRepository = ReactiveCommand.CreateAsyncObservable(canPublish, PublishImpl);

            PublishRepository.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    PublishBranchIfExists();
                });

            PublishRepository.ThrownExceptions.Subscribe(ex =>
            {
                if (ex.IsCriticalException()) return;

                log.Error("Error publishing repository.", ex);
                PublishRepositoryUserError.Throw(ex);
            });

            isPublishing = PublishRepository.IsExecuting.ToProperty(this, x => x.IsPublishing, false);

            var canKeepPrivateObs = this.WhenAny(x => x.SelectedAccount.IsEnterprise, x => x.SelectedAccount.IsOnFreePlan,
                x => x.SelectedAccount.HasMaximumPrivateRepositories, (isEnterprise, isOnFreePlan,
                hasMaxPrivateRepos) => isEnterprise.Value || (!isOnFreePlan.Value && !hasMaxPrivateRepos.Value));

            canKeepPrivate = canKeepPrivateObs
                .CombineLatest(PublishRepository.IsExecuting, (canKeep, publishing) => canKeep && !publishing)
                .ToProperty(this, x => x.CanKeepPrivate, false);

            canKeepPrivateObs.Where(x => !x)
                .Subscribe(x => KeepPrivate = false);

            UpgradeAccountPlan = ReactiveCommand.Create();
            UpgradeAccountPlan.ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x => browser.OpenBillingUrl(SelectedAccount));

            UpgradeAccountPlan.ThrownExceptions.Subscribe(ex =>
            {
                if (ex.IsCriticalException()) return;

                log.Error("Error navigating to billing.", ex);
                PublishRepositoryUserError.Throw(ex);
            });

            Reset = ReactiveCommand.Create();
            Reset.ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        ResetState();
                    });

            RepositoryName = repositoryVm.Model.Name;
            Accounts = host.Accounts;
            SelectedAccount = host.User;
        }

        public ReactivePropertyValidator<string> RepositoryNameValidator { get; private set; }

        public ReactiveCommand<Unit> PublishRepository { get; private set; }
        public ReactiveCommand<object> UpgradeAccountPlan
        {
            get; private set;
        }
        public ReactiveCommand<object> Reset { get; private set; }


        public string RepositoryName
        {
            get { return repositoryName; }
            set { this.RaiseAndSetIfChanged(ref repositoryName, value); }
        }

        public string RepositoryNameWarningText
        {
            get { return repositoryNameWarningText.Value; }
        }

        public string SafeRepositoryName
        {
            get { return safeRepositoryName.Value; }
        }

        public bool ShowRepositoryNameWarning
        {
            get { return showSafeRepositoryNameWarning.Value; }
        }

        public string Description
        {
            get { return description; }
            set { this.RaiseAndSetIfChanged(ref description, value); }
        }

        public bool KeepPrivate
        {
            get { return keepPrivate; }
            set { this.RaiseAndSetIfChanged(ref keepPrivate, value); }
        }

        public bool IsPublishing
        {
            get { return isPublishing.Value; }
        }

        public bool CanKeepPrivate
        {
            get { return canKeepPrivate.Value; }
        }

        public bool ShowUpgradeToPaidPlanWarning
        {
            get { return showUpgradeToPaidPlanWarning.Value; }
        }

        public bool ShowUpgradePlanWarning
        {
            get { return showUpgradePlanWarning.Value; }
        }

        public ReactiveList<IAccount> Accounts
        {
            get { return accounts; }
            private set { this.RaiseAndSetIfChanged(ref accounts, value); }
        }

        public IAccount SelectedAccount
        {
            get { return selectedAccount; }
            set { this.RaiseAndSetIfChanged(ref selectedAccount, value); }
        }

        IObservable<Unit> PublishImpl(object arg)
        {
            log.Info(CultureInfo.InvariantCulture, "Creating on {0} in account '{1}'", repositoryHost.Address.ApiUri, SelectedAccount.Login);

            var repo = new GitHubRepository(SafeRepositoryName, Description, KeepPrivate, true, true, true);
            var branch = localRepository.Branches.CurrentBranch;

            return localRepository.Model
                .PublishToHost(repositoryHost, branch, repo, SelectedAccount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Catch<Unit, PrivateRepositoryQuotaExceededException>(ex =>
                {
                    PublishRepositoryUserError.ThrowPrivateQuotaExceeded(ex, SelectedAccount);
                    return Observable.Empty<Unit>();
                })
                .Catch<Unit, RepositoryExistsException>(ex =>
                {
                    PublishRepositoryUserError.Throw(ex);
                    return Observable.Empty<Unit>();
                })
                .Catch<Unit, ForbiddenException>(ex =>
                {
                    PublishRepositoryUserError.Throw(ex);
                    return Observable.Empty<Unit>();
                })
                .Catch<Unit, ApiValidationException>(ex =>
                {
                    PublishRepositoryUserError.Throw(ex);
                    return Observable.Empty<Unit>();
                })
                .Do(_ => {}, () =>
                {
                    RepositoryName = null;
                    Description = null;
                    localRepository.HidePopups.Execute(null);

                    repositoryHost.Refresh();
                });
        }

        void PublishBranchIfExists()
        {
            if (localRepository.History.Commits.Any())
                localRepository.Branches.CurrentBranch.TogglePublishStateCommand.TryExecute(null);
        }

        void ResetState()
        {
            if (string.IsNullOrEmpty(RepositoryName))
                RepositoryName = localRepository.Model.Name;
        }
    }
}
