/*
 * Runs a first-run wizard that searches the machine for local repositories, lets the user tick
 * which ones to add, and on finishing broadcasts the chosen directories over the message bus.
 * Activation starts an asynchronous search whose results are appended to LocalRepos on the UI
 * thread, and HasFoundRepos follows that collection's count. Skipping, cancelling and finishing
 * all close the wizard. Any deactivation marks the wizard as already run in settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Caliburn.Micro;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(WelcomeWizardViewModel))]
    public class WelcomeWizardViewModel : OptionsViewModel, IWelcomeWizardViewModel
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        readonly ObservableAsPropertyHelper<bool> hasFoundRepos;
        bool isLoading;

        [ImportingConstructor]
        public WelcomeWizardViewModel(IAppContext appContext, ILoginShell loginShell)
            :base(appContext, loginShell)
        {
            ShowBackButton = false;

            LocalRepos = appContext.Get<IPotentialGitRepoPath>();
            // HasFoundRepos becomes true once the count of all children rises above zero (the
            // first added repo gives a count of 1, so true) and raises a property change through
            // the helper.
            hasFoundRepos = LocalRepos.AllChildren.CountChanged
                .Select(x => x > 0)
                .ToProperty(this, x => x.HasFoundRepos);

            SkipSetupCommand = ReactiveCommand.Create();
            SkipSetupCommand.Subscribe(_ => SkipSetup());
        }

        public ReactiveCommand<object> SkipSetupCommand { get; private set; }

        public bool HasFoundRepos
        {
            get { return hasFoundRepos.Value; }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { this.RaiseAndSetIfChanged(ref isLoading, value); }
        }

        public IPotentialGitRepoPath LocalRepos { get; private set; }
        public ICollection<string> RepositoriesToAdd
        {
            get
            {
                // An entry counts only if it is a Git repo, is explicitly selected (a null
                // IsSelected fails the == true test), and passes IsValidRepo; each read builds a
                // new array.
                return LocalRepos.AllChildren
                    .Where(x => x.IsGitRepo && x.IsSelected == true)
                    .Where(x => x.IsValidRepo())
                    .Select(x => x.Directory)
                    .ToArray();
            }
        }

        public override void Cancel()
        {
            SkipSetup();
        }

        public void Done()
        {
            // Sent under the "RepositoriesToAdd" contract, so only subscribers listening on that
            // name receive the list.
            MessageBus.Current.SendMessage(RepositoriesToAdd, "RepositoriesToAdd");
            TryClose(false);
        }

        public void SkipSetup()
        {
            TryClose(false);
        }

        public void UpdateGitConfig()
        {
            if (!CanUpdateGitConfig())
                return;

            // Success is ignored and failures are only logged, so the wizard continues either way.
            GitConfig.SaveNameAndEmail(GitName, GitEmail)
                .Subscribe(x => {}, ex => log.Warn("Failed to save git config", ex));
        }

        protected override void OnActivate()
        {
            IsLoading = true;
            AppContext.OperatingSystem.FindLocalRepositories(null)
                .SelectMany(x => x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Finally(() => IsLoading = false)
                .Subscribe(x => LocalRepos.Add(x),
                    ex => log.Warn("Failed while finding local repos", ex));
        }

        protected override void OnLogInSucceeded()
        {
            RefreshingSettings();
        }

        protected override void OnDeactivate(bool close)
        {
            // Set before base deactivation whether the user finished, skipped or cancelled.
            Settings.HasRunWelcomeWizard = true;
            base.OnDeactivate(close);
        }
    }
}
