/*
 * Backs a modal options screen that loads user settings, git name and email, the chosen shell and
 * theme, and writes them back on save. The constructor wires reactive streams so that derived
 * flags (custom shell chosen, theme changed, logged-in users, command enablement) recompute
 * whenever their sources change. Activation resets the login control and calls RefreshingSettings,
 * which fills the editable properties from Settings and git config, querying the host's email list
 * when config has no email. Update and ScanImpl both save through TrySaveSettings, which validates
 * first. Update then closes the screen, restarting the app if the theme changed, while ScanImpl
 * deactivates the screen and hands over to the scan view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Caliburn.Micro;
using GitHub.Extensions;
using GitHub.IO;
using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;
using ReactiveObjectExpressionMixin = ReactiveUI.ReactiveObjectExpressionMixin;
using ReactiveNotifyPropertyChangedMixin = ReactiveUI.ReactiveNotifyPropertyChangedMixin;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Shells;
using GitHub.UI;

namespace GitHub.ViewModels
{
    [Export(typeof(IOptionsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OptionsViewModel : ReactiveModalScreen, IOptionsViewModel
    {
        /// <summary>
        /// Follows IsValid, starting as true until the first validation result arrives.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> canUpdate;
        private readonly ObservableAsPropertyHelper<bool> canOpenPath;
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private IRepositoryHosts repositoryHosts;
        private string customShellPathToExe;
        private string gitEmail;
        private string gitName;
        /// <summary>
        /// True only while the selected shell item is named "Custom", which also switches on the
        /// ValidateIf rule for CustomShellPathToExe.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> isCustomShellSelected;
        private readonly IWindows windows;
        private readonly IOperatingSystem operatingSystem;
        private string storageDirectory;
        /// <summary>
        /// Holds null until both login streams have emitted, then a fresh list on each login
        /// change.
        /// </summary>
        private readonly ObservableAsPropertyHelper<ReactiveList<ILoggedInUserViewModel>> loggedInUsers;
        private bool sendUsageData = true;
        private readonly ObservableAsPropertyHelper<string> saveButtonText;
        /// <summary>
        /// True when the theme that would be saved differs from Settings.Theme; it drives the save
        /// button text, Scan enablement and the restart in Update.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> showThemeHasChanged;

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "We can try and reduce the complexity the next time we change this.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        [ImportingConstructor]
        public OptionsViewModel(IAppContext appContext, ILoginShell loginShell)
            : base(appContext)
        {
            Ensure.ArgumentNotNull(loginShell, "loginShell");

            AppContext = appContext;
            LoginControlViewModel = appContext.Get<ILoginControlViewModel>();
            GitConfig = appContext.Get<IGitConfig>();
            RepositoryHosts = appContext.Get<IRepositoryHosts>();

            // Shell menu items come from the launcher's shell metadata names, so the "Custom" and
            // "PowerShell" lookups below only match if the launcher supplies those names.
            Shells = new SelectionCollectionHelper<MenuItem>(
                appContext.Get<IGitShellLauncher>()
                    .GetShellsMetadata()
                    .Select(m => MenuItem.Create(m.Name)));

            windows = appContext.Get<IWindows>();
            operatingSystem = appContext.OperatingSystem;

            Settings = appContext.Get<IUserSettingsModel>();

            isCustomShellSelected = this.WhenAny(x => x.Shells.SelectedItem,
                    x => x.Value != null && x.Value.Name == "Custom")
                .ToProperty(this, x => x.IsCustomShellSelected);

            // Raising a change for CustomShellPathToExe when the custom flag flips lets bindings
            // and validation that watch that property re-read it, since the path's required and
            // file rules only apply while a custom shell is chosen.
            this.WhenAny(x => x.IsCustomShellSelected, x => x.Value)
                .Subscribe(
                    customSelected => this.RaisePropertyChanged(x => x.CustomShellPathToExe));

            canUpdate = this.WhenAny(x => x.IsValid, x => x.Value)
                .ToProperty(this, x => x.CanUpdate, true);

            canOpenPath = this.WhenAny(x => x.IsValid, x => x.Value)
                .Select(valid => valid || String.IsNullOrEmpty(this["StorageDirectory"]))
                .ToProperty(this, x => x.CanOpenPath, true);

            // Each login command is enabled only for login modes that include its host kind; both
            // open the same login view.
            GotoLoginCommand = ReactiveCommand.Create(this.WhenAny(x => x.LoginControlViewModel.LoginMode, x =>
                        x.Value == LoginMode.DotComOrEnterprise || x.Value == LoginMode.DotComOnly));
            GotoLoginCommand.Subscribe(_ => loginShell.ShowLoginView());

            GotoEnterpriseLoginCommand = ReactiveCommand.Create(this.WhenAny(x => x.LoginControlViewModel.LoginMode, x =>
                        x.Value == LoginMode.DotComOrEnterprise || x.Value == LoginMode.EnterpriseOnly));
            GotoEnterpriseLoginCommand.Subscribe(_ => loginShell.ShowLoginView());

            // CombineLatest waits for both hosts' IsLoggedIn streams and rebuilds the list on each
            // change, e.g. GitHub true and Enterprise false yields a one-item list with only the
            // GitHub user.
            loggedInUsers = this.WhenAny(x => x.RepositoryHosts.GitHubHost.IsLoggedIn, x => x.Value)
                .CombineLatest(
                    this.WhenAny(x => x.RepositoryHosts.EnterpriseHost.IsLoggedIn, x => x.Value),
                    GetLoggedInUserViewModels)
                .ToProperty(this, x => x.LoggedInUsers, null);

            LoginControlViewModel.CancelCommand
                .Subscribe(_ => Cancel());

            this.LoginControlViewModel.AuthenticationResults.Where(x => x.IsSuccess())
                .Subscribe(_ => OnLogInSucceeded());

            Themes = new SelectionCollectionHelper<MenuItem>(new[]
            {
                MenuItem.Create("Light"),
                MenuItem.Create("Dark"),
            });

            // Worked case: Dark selected while Settings.Theme is "Default" gives "Dark" !=
            // "Default", so the flag is true; selecting Light gives "Default" and the flag is
            // false.
            showThemeHasChanged = this.WhenAny(
                x => x.Themes.SelectedItem,
                x => x.Settings.Theme,
                (_, y) => GetThemeNameForSettings() != y.Value)
                .ToProperty(this, x => x.ShowThemeHasChanged);

            // Made after showThemeHasChanged, which it reads. Scan saves settings but never
            // restarts the app. It is therefore disabled while a pending theme change still needs a restart to take effect.
            var canScan = this.WhenAny(x => x.ShowThemeHasChanged, x => !x.Value);

            Scan = ReactiveCommand.CreateAsyncObservable(canScan, _ => ScanImpl());

            // Matches the restart that Update performs when the theme changed.
            saveButtonText = this.WhenAny(x => x.ShowThemeHasChanged,
                    x => x.Value ?
                        "Save and restart" : 
                        "Save")
                .ToProperty(this, x => x.SaveButtonText);
        }

        public ReactiveCommand<Unit> Scan { get; private set; }
        public ReactiveCommand<object> GotoLoginCommand { get; private set; }
        public ReactiveCommand<object> GotoEnterpriseLoginCommand { get; private set; }

        [GitHub.Validation.File(RequireExistence = true)]
        [System.ComponentModel.DataAnnotations.StringLength(260, ErrorMessage = "The path must not exceed 260 characters")]
        [GitHub.Validation.ValidateIf("IsCustomShellSelected")]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please enter the path to a custom shell or select another shell")]
        public string CustomShellPathToExe
        {
            get { return customShellPathToExe; }
            set { this.RaiseAndSetIfChanged(ref customShellPathToExe, value); }
        }

        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Git requires an email address")]
        public string GitEmail
        {
            get { return gitEmail; }
            set { this.RaiseAndSetIfChanged(ref gitEmail, value); }
        }
    
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please enter your name")]
        public string GitName
        {
            get { return gitName; }
            set { this.RaiseAndSetIfChanged(ref gitName, value); }
        }

        public bool IsCustomShellSelected => isCustomShellSelected.Value;

        public bool SendUsageData
        {
            get { return sendUsageData; }
            set { this.RaiseAndSetIfChanged(ref sendUsageData, value); }
        }

        public bool CanUpdate => canUpdate.Value;
        public bool CanOpenPath => canOpenPath.Value;

        protected IAppContext AppContext { get; private set; }
        public ILoginControlViewModel LoginControlViewModel { get; private set; }

        protected IGitConfig GitConfig { get; private set; }

        public string SaveButtonText => saveButtonText.Value;

        public IUserSettingsModel Settings { get; private set; }
        public SelectionCollectionHelper<MenuItem> Shells { get; private set; }
        public SelectionCollectionHelper<MenuItem> Themes { get; private set; }

        public bool ShowThemeHasChanged => showThemeHasChanged.Value;

        [GitHub.Validation.Directory(RequireRootedPath = true)]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please enter a storage directory")]
        public string StorageDirectory
        {
            get { return storageDirectory; }
            set { this.RaiseAndSetIfChanged(ref storageDirectory, value); }
        }

        protected IRepositoryHosts RepositoryHosts
        {
            get { return repositoryHosts; }
            set { this.RaiseAndSetIfChanged(ref repositoryHosts, value); }
        }

        public ReactiveList<ILoggedInUserViewModel> LoggedInUsers => loggedInUsers.Value;
        public bool ShowThemeSelection => true;

        public override void Cancel()
        {
            // Closes without a dialog result, so nothing entered is saved.
            TryClose(false);
        }

        protected override void OnActivate()
        {
            LoginControlViewModel.Reset().Subscribe(); // Resets the LoginControlViewModel
            // Reloads values on every activation, so edits from a cancelled earlier session are
            // discarded.
            RefreshingSettings();
        }

        protected virtual void OnLogInSucceeded()
        {
        }

        public void OpenPath()
        {
            // Captured before the browse dialog so it can be restored if the dialog returns no
            // selection.
            var path = StorageDirectory;

            try
            {
                // The directory is created first so the browse dialog can open on it; an access
                // failure is shown to the user and stops the browse.
                operatingSystem.CreateDirectory(path);
            }
            catch (UnauthorizedAccessException ex)
            {
                ex.ShowUserErrorMessage(ErrorType.Global);
                return;
            }
            catch (Exception ex)
            {
                log.Error(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Browse button should have been disabled when browsing for the directory '{0}'", storageDirectory), ex);
                return;
            }

            var pr = windows.BrowseForDirectory(path,
                "Choose a default repository directory.");

            // A null SelectedPath, as when the dialog is dismissed, keeps the previous path.
            StorageDirectory = pr.SelectedPath ?? path;
        }

        public void RefreshingSettings()
        {
            try
            {
                // Any failure in these settings reads is only logged, leaving the rest of the
                // block unset, and loading continues with the git identity below.
                Shells.SelectedItem = Shells.Items.OnlyOrDefault(x => x.Name == Settings.DefaultGitShell);
                CustomShellPathToExe = Settings.CustomShell;
                StorageDirectory = Settings.GetBaseRepositoryPath();
                SendUsageData = Settings.SendUsageData;
                // Settings stores "Default" for Light, which matches no item, so it falls back to
                // Items[0], the Light entry.
                Themes.SelectedItem = Themes.Items.FirstOrDefault(x => x.Name == Settings.Theme) ?? Themes.Items[0];
            }
            catch (Exception ex)
            {
                log.Error("Error while refreshing settings", ex);
            }

            // GitHub's account takes precedence when both hosts are logged in; with neither, a
            // null account is passed.
            IAccount sourceAccount = null;
            if (RepositoryHosts.GitHubHost.IsLoggedIn)
            {
                sourceAccount = GitHubHost.User;
            }
            else if (EnterpriseHost.IsLoggedIn)
            {
                sourceAccount = EnterpriseHost.User;
            }

            GitConfig.GetNameAndEmail(sourceAccount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    GitName = x.Item1;
                    GitEmail = x.Item2;
                    // we only have the email if x.Item2 is not empty
                    if (String.IsNullOrWhiteSpace(x.Item2) && RepositoryHosts.IsLoggedInToAnyHost)
                    {
                        // Uses the same GitHub-first precedence as the account choice above.
                        var host = GitHubHost.IsLoggedIn ? GitHubHost : EnterpriseHost;
                        host.ApiClient.GetEmails().Subscribe(emails =>
                        {
                            // Ordering by Primary descending puts a primary address first; an
                            // empty list leaves GitEmail as it came from git config.
                            var email = emails.OrderByDescending(e => e.Primary).FirstOrDefault();
                            if (email != null)
                            {
                                GitEmail = email.Email;
                            }
                        }, error =>
                        {
                            log.Error("Could not get email addresses", error);
                        });
                    }
                    // Runs once name and email are set, so errors reflect the loaded values; the
                    // email lookup above completes later and may change GitEmail after this call.
                    this.Validate();
                }, ex => log.Error("Tried to fetch GitConfig", ex));
        }

        public IObservable<Unit> ScanImpl()
        {
            try
            {
                // Saves without closing, deactivating this screen before the scan view is shown.
                Update(false);
                ParentShell.ShowScanForRepos(this);
            }
            catch (System.Exception ex)
            {
                // The failure becomes a user error message whose result is mapped to Unit, so the
                // Scan command completes instead of faulting.
                return ex.ShowUserErrorMessage(ErrorType.ScanFailed).SelectUnit();
            }

            return Observable.Return(Unit.Default);
        }

        public void Update()
        {
            Update(true);
        }

        public void Update(bool close)
        {
            // Returns false without saving when validation fails; the close or deactivate below
            // runs either way.
            TrySaveSettings();

            if (close)
            {
                if (ShowThemeHasChanged)
                {
                    // Starts a new instance and then shuts down the current one, because the
                    // changed theme takes effect only after a restart.
                    System.Windows.Forms.Application.Restart();
                    System.Windows.Application.Current.Shutdown();
                }

                TryClose(false);
            }
            else
            {
                (this as IDeactivate).Deactivate(false);
            }
        }

        bool TrySaveSettings()
        {
            if (!Validate())
            {
                return false;
            }

            // Applies only when neither the UI nor settings has a shell; picks PowerShell by
            // case-insensitive name, else the first shell.
            if (this.Shells.SelectedItem == null && Settings.DefaultGitShell == null)
            {
                // NB: This condition only occurs if the app has been launched from Windows and the welcome screen has never been displayed
                // i.e. it should only occur once
                this.Shells.SelectedItem = this.Shells.Items.SingleOrDefault(x => x.Name.Equals("PowerShell", StringComparison.OrdinalIgnoreCase)) ?? this.Shells.Items[0];
            }

            if (this.Shells.SelectedItem != null)
            {
                // Not validated as empty, don't save
                Settings.DefaultGitShell = this.Shells.SelectedItem.Name;
            }

            // The storage directory, custom shell path, usage flag and theme are written whether
            // or not they changed.
            Settings.BaseRepositoryDirectory = StorageDirectory;
            Settings.CustomShell = CustomShellPathToExe;
            Settings.SendUsageData = SendUsageData;
            Settings.Theme = GetThemeNameForSettings();

            // Git identity is written only when both name and email are non-empty, so a partial
            // identity never overwrites config.
            if (CanUpdateGitConfig())
            {
                // The save runs asynchronously; failures are only logged and do not stop the
                // settings save.
                GitConfig.SaveNameAndEmail(GitName, GitEmail).Subscribe(
                    _ => { }, ex => log.Error("Tried to save settings", ex));
            }

            // Blocks until the settings are persisted, so a restart or scan that follows reads the
            // saved values.
            Settings.ForceSave().Wait();
            return true;
        }

        /// <summary>
        /// Only "Dark" is stored by name; Light or no selection maps to "Default", the value the
        /// Light fallback above reads back.
        /// </summary>
        string GetThemeNameForSettings()
        {
            if (Themes.SelectedItem != null)
            {
                switch (Themes.SelectedItem.Name)
                {
                    case "Dark":
                        return "Dark";
                }
            }

            return "Default";
        }

        protected bool CanUpdateGitConfig()
        {
            // Both values must be non-empty, e.g. name "A" with an empty email returns false.
            return !String.IsNullOrEmpty(GitName) && !String.IsNullOrEmpty(GitEmail);
        }

        ReactiveList<ILoggedInUserViewModel> GetLoggedInUserViewModels(bool githHubLoggedIn, bool enterpriseLoggedIn)
        {
            return new ReactiveList<ILoggedInUserViewModel>(GetLoggedInHosts(githHubLoggedIn, enterpriseLoggedIn));
        }
        
        /// <summary>
        /// Yields GitHub before Enterprise, so the list order is fixed, with one view model per
        /// logged-in host.
        /// </summary>
        IEnumerable<ILoggedInUserViewModel> GetLoggedInHosts(bool githHubLoggedIn, bool enterpriseLoggedIn)
        {
            if (githHubLoggedIn)
                yield return new LoggedInUserViewModel(AppContext, RepositoryHosts.GitHubHost);
            if (enterpriseLoggedIn)
                yield return new LoggedInUserViewModel(AppContext, RepositoryHosts.EnterpriseHost);
        }

        IRepositoryHost GitHubHost
        {
            get { return RepositoryHosts.GitHubHost; }
        }

        IRepositoryHost EnterpriseHost
        {
            get { return RepositoryHosts.EnterpriseHost; }
        }
    }
}
