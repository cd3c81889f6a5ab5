/*
 * Tracks a staff-mode toggle that is stored in a shared cache and reports whether it is actually
 * in effect. The constructor combines the toggle with the login state and the logged-in user's
 * staff flag into IsStaffModeEnabled. It then subscribes to write later toggle changes back to the
 * cache, and finally loads the stored value. Because the writer is already subscribed, a loaded
 * value of true is itself saved again.
 */
using System;
using System.ComponentModel.Composition;
using GitHub.Models;
using GitHub.Helpers;
using System.Reactive.Linq;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [Export(typeof(IFeaturePreview))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FeaturePreview : ReactiveObject, IFeaturePreview
    {
        private readonly ObservableAsPropertyHelper<bool> isStaffModeEnabled;
        private bool isStaffMode;

        [ImportingConstructor]
        public FeaturePreview(IAppContext appContext)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");

            AppContext = appContext;
            AccountsList = AppContext.Get<IDashboardAccountsListViewModel>();
            var cache = AppContext.Get<ISharedCache>();

            // True only while all three hold; for example, with the toggle on but no one logged
            // in, this yields false.
            isStaffModeEnabled = this
                .WhenAny(
                    x => x.IsStaffMode,
                    y => y.AccountsList.GitHubHost.Model.IsLoggedIn,
                    z => z.AccountsList.GitHubHost.Model.User.IsGitHubStaff,
                    (x, y, z) => x.Value && y.Value && z.Value)
                .ToProperty(this, x => x.IsStaffModeEnabled);

            // Skip(1) drops the value WhenAny emits on subscription, so construction alone writes
            // nothing to the cache.
            this.WhenAny(x => x.IsStaffMode, x => x.Value)
                .Skip(1)
                .Subscribe(x => { cache.SetStaffMode(x); });

            cache.GetStaffMode()
                .Subscribe(x => { IsStaffMode = x; });
        }

        public bool IsStaffModeEnabled { get { return isStaffModeEnabled.Value; } }

        public bool IsDebug { get { return false; } }

        protected IDashboardAccountsListViewModel AccountsList { get; private set; }
        public IAppContext AppContext { get; private set; }

        bool IsStaffMode
        {
            get { return isStaffMode; }
            set { this.RaiseAndSetIfChanged(ref isStaffMode, value); }
        }

        public bool ToggleStaffMode()
        {
            // Flipping the toggle raises a change, which the subscription above persists to the
            // cache.
            IsStaffMode = !IsStaffMode;
            return IsStaffMode;
        }
    }
}
