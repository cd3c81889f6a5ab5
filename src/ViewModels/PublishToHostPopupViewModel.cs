/*
 * Drives a popup for publishing the current repository to either the dot-com host or an enterprise
 * host. It watches each host's login state in the accounts list, and when a host reports logged in
 * with a non-null model, the factory builds a publish view model for this repository and that
 * host. Showing the popup picks the starting tab, and hiding it resets both hosts' login and
 * publish view models. While the popup is open, an application-activated event refreshes both host
 * models; this only reaches Handle because the constructor ends by subscribing to the event
 * aggregator.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Extensions;
using ReactiveUI;
using System.Windows.Threading;

namespace GitHub.ViewModels
{
    public class PublishToHostPopupViewModel : ReactiveObject, IPublishToHostPopupViewModel, IHandle<ApplicationActivatedEvent>
    {
        /// <summary>
        /// Stays null until the dot-com host first reports logged in. False login values are
        /// filtered out, so after a logout it keeps the last view model built.
        /// </summary>
        readonly ObservableAsPropertyHelper<IPublishToHostViewModel> publishToGitHubViewModel;
        readonly ObservableAsPropertyHelper<IPublishToHostViewModel> publishToEnterpriseViewModel;
        
        ILoginToGitHubForEnterpriseViewModel logInToGitHubForEnterpriseViewModel;
        ILoginToGitHubViewModel logInToGitHubViewModel;
        IOldBranchModel currentBranch;
        bool isPopupVisible;
        bool isGitHubTabSelected;
        bool isEnterpriseTabSelected;
        /// <summary>
        /// Mirrors AccountsList.GitHubHost.IsLoggedIn through the WhenAny chain set up in the
        /// constructor; the enterprise field below does the same for EnterpriseHost.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> isLoggedIntoGitHub;
        readonly ObservableAsPropertyHelper<bool> isLoggedIntoEnterprise;
        readonly ObservableAsPropertyHelper<bool> canPublishToRemote;
        Rect? location;

        /// <summary>
        /// The WhenAny property paths in the constructor start from these two properties, which are
        /// assigned once there.
        /// </summary>
        IDashboardAccountsListViewModel AccountsList { get; set; }
        IRepositoryModel Repository { get; set; }

        public PublishToHostPopupViewModel(
            IDashboardAccountsListViewModel accountsList,
            IRepositoryViewModel repositoryVm,
            IPublishToHostFactory publishToHostFactory,
            ILoginToGitHubForEnterpriseViewModel loginToGitHubForEnterprise,
            ILoginToGitHubViewModel loginToGitHubViewModel, 
            IEventAggregator eventAggregator)
        {
            Ensure.ArgumentNotNull(accountsList, "accountsList");
            Ensure.ArgumentNotNull(repositoryVm, "repositoryVm");
            Ensure.ArgumentNotNull(publishToHostFactory, "publishToHostFactory");
            Ensure.ArgumentNotNull(loginToGitHubForEnterprise, "loginToGitHubForEnterprise");
            Ensure.ArgumentNotNull(loginToGitHubViewModel, "loginToGitHubViewModel");
            Ensure.ArgumentNotNull(eventAggregator, "eventAggregator");

            Repository = repositoryVm.Model;
            AccountsList = accountsList;
            // Both login view models are assigned before the visibility subscriptions, which call
            // their Reset commands.
            LogInToGitHubForEnterpriseViewModel = loginToGitHubForEnterprise;
            LogInToGitHubViewModel = loginToGitHubViewModel;

            // Hide only clears IsPopupVisible; the reset work is done by the subscription that
            // watches visibility turning false.
            Hide = ReactiveCommand.Create();
            Hide.Subscribe(x => IsPopupVisible = false);

            // WhenAny follows the whole chain, so a change notification from any link (a new host
            // object or a new IsLoggedIn value) pushes the current login flag.
            var whenDotComIsLoggedIn = this.WhenAny(x => x.AccountsList.GitHubHost.IsLoggedIn, x => x.Value);
            var whenEnterpriseIsLoggedIn = this.WhenAny(x => x.AccountsList.EnterpriseHost.IsLoggedIn, x => x.Value);

            isLoggedIntoGitHub = whenDotComIsLoggedIn.ToProperty(this, x => x.IsLoggedIntoGitHub);            
            isLoggedIntoEnterprise = whenEnterpriseIsLoggedIn.ToProperty(this, x => x.IsLoggedIntoEnterprise);

            // Every true emission builds a new publish view model, so a repeated true creates
            // another. WhereNotNull skips the case where the host is logged in but has no model
            // yet.
            publishToEnterpriseViewModel = whenEnterpriseIsLoggedIn
                .Where(x => x)
                .Select(_ => AccountsList.EnterpriseHost.Model)
                .WhereNotNull()
                .Select(x => publishToHostFactory.CreateForHost(repositoryVm, x))
                .ToProperty(this, x => x.PublishToEnterpriseViewModel);

            publishToGitHubViewModel = whenDotComIsLoggedIn
                .Where(x => x)
                .Select(_ => AccountsList.GitHubHost.Model)
                .WhereNotNull()
                .Select(x => publishToHostFactory.CreateForHost(repositoryVm, x))
                .ToProperty(this, x => x.PublishToGitHubViewModel);
            
            // True only when the repository has no remote and the branch is not detached. For
            // example, HasRemote false and IsDetachedHead false gives true, while any remote gives
            // false.
            canPublishToRemote = this.WhenAny(x => x.Repository.HasRemote, x => x.CurrentBranch.IsDetachedHead, (hasRemote, detached) => !hasRemote.Value && !detached.Value)
                .ToProperty(this, x => x.CanPublishToRemote);

            // Starts on the enterprise tab only when dot-com is logged out and enterprise is
            // logged in. Both logged in selects dot-com, and so does neither logged in; the two
            // tab flags always end up opposite.
            this.WhenAny(x => x.IsPopupVisible, (x) => x.Value)
                .Where(isPopupVisible => isPopupVisible)
                .Subscribe(x =>
                {
                    IsEnterpriseTabSelected = !AccountsList.GitHubHost.IsLoggedIn && AccountsList.EnterpriseHost.IsLoggedIn;
                    IsGitHubTabSelected = !IsEnterpriseTabSelected;
                });

            // WhenAny emits the current value when subscribed, so the popup starting hidden runs
            // both resets once during construction. Both publish helpers already exist by then, so
            // the null checks in the reset methods hold.
            this.WhenAny(x => x.IsPopupVisible, (x) => x.Value)
                .Where(isVisible => !isVisible)
                .Subscribe(x =>
                {
                    ResetEnterpriseTab();
                    ResetDotComTab();
                });

            // Registers this instance so the aggregator delivers ApplicationActivatedEvent to
            // Handle.
            eventAggregator.Subscribe(this);
        }

        public IPublishToHostViewModel PublishToGitHubViewModel
        {
            get { return publishToGitHubViewModel.Value; }
        }

        public IPublishToHostViewModel PublishToEnterpriseViewModel
        {
            get { return publishToEnterpriseViewModel.Value; }
        }

        public ILoginToGitHubForEnterpriseViewModel LogInToGitHubForEnterpriseViewModel
        {
            get { return logInToGitHubForEnterpriseViewModel; }
            private set { this.RaiseAndSetIfChanged(ref logInToGitHubForEnterpriseViewModel, value); }
        }

        public ILoginToGitHubViewModel LogInToGitHubViewModel
        {
            get { return logInToGitHubViewModel; }
            private set { this.RaiseAndSetIfChanged(ref logInToGitHubViewModel, value); }
        }

        public IOldBranchModel CurrentBranch
        {
            get { return currentBranch; }
            set { this.RaiseAndSetIfChanged(ref currentBranch, value); }
        }

        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        }

        public bool IsGitHubTabSelected
        {
            get { return isGitHubTabSelected; }
            set { this.RaiseAndSetIfChanged(ref isGitHubTabSelected, value); }
        }

        public bool IsEnterpriseTabSelected
        {
            get { return isEnterpriseTabSelected; }
            set { this.RaiseAndSetIfChanged(ref isEnterpriseTabSelected, value); }
        }

        public bool IsLoggedIntoGitHub
        {
            get { return isLoggedIntoGitHub.Value; }
        }

        public bool IsLoggedIntoEnterprise
        {
            get { return isLoggedIntoEnterprise.Value; }
        }

        public bool CanPublishToRemote
        {
            get { return canPublishToRemote.Value; }
        }

        public ReactiveCommand<object> Hide { get; private set; }

        public Rect? Location
        {
            get { return location; }
            set { this.RaiseAndSetIfChanged(ref location, value); }
        }

        public ViewModelActivator Activator { get; protected set; }

        /// <summary>
        /// Activation while the popup is hidden does nothing.
        /// </summary>
        public void Handle(ApplicationActivatedEvent message)
        {
            if (IsPopupVisible)
            {
                RefreshAccounts();
            }
        }

        /// <summary>
        /// Each host model is refreshed only if present; a missing model is skipped, not created.
        /// </summary>
        void RefreshAccounts()
        {
            if (AccountsList.GitHubHost.Model != null)
                AccountsList.GitHubHost.Model.Refresh();

            if (AccountsList.EnterpriseHost.Model != null)
                AccountsList.EnterpriseHost.Model.Refresh();
        }

        /// <summary>
        /// The login reset runs unconditionally, while the publish reset waits until a dot-com
        /// publish view model has been built. Each goes through TryExecute on its Reset command.
        /// </summary>
        void ResetDotComTab()
        {
            LogInToGitHubViewModel.Reset.TryExecute();

            if (PublishToGitHubViewModel != null)
            {
                PublishToGitHubViewModel.Reset.TryExecute();
            }
        }

        /// <summary>
        /// Same pattern as ResetDotComTab, applied to the enterprise login and publish view models.
        /// </summary>
        void ResetEnterpriseTab()
        {
            LogInToGitHubForEnterpriseViewModel.Reset.TryExecute();

            if (PublishToEnterpriseViewModel != null)
            {
                PublishToEnterpriseViewModel.Reset.TryExecute();
            }
        }
    }
}
