/*
 * Presents one account as a dashboard tile, exposing the account's avatar, login, plan and
 * repository counts, local flag and a tooltip as read-only properties. Each exposed value is an
 * ObservableAsPropertyHelper fed by WhenAny on the wrapped IAccount, so the tile raises change
 * notifications when the model's value changes. The helpers are registered with WhenActivated so
 * they are disposed when the view deactivates, while IsSelected is plain state held on the tile.
 */
using System;
using System.Reactive.Linq;
using GitHub.Models;
using GitHub.Extensions;
using GitHub.Helpers;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class DashboardAccountTileViewModel : ReactiveUI.ReactiveObject, IDashboardAccountTileViewModel, ISelectable
    {
        private bool isSelected;

        public DashboardAccountTileViewModel(IAccount model)
        {
            Ensure.ArgumentNotNull(model, "model");
            Model = model;
            // WhenActivated below needs this activator, and the view drives activation through it.
            Activator = new ReactiveUI.ViewModelActivator();

            avatar = this.WhenAny(x => x.Model.Avatar, x => x.Value)
                .ToProperty(this, vm => vm.Avatar);

            login = this.WhenAny(x => x.Model.Login, x => x.Value)
                .ToProperty(this, m => m.Login);

            ownedPrivateRepositoryCount = this.WhenAny(x => x.Model.OwnedPrivateRepos, x => x.Value)
                .ToProperty(this, vm => vm.OwnedPrivateRepositoryCount);

            privateRepositoriesInPlanCount = this.WhenAny(x => x.Model.PrivateReposInPlan, x => x.Value)
                .ToProperty(this, vm => vm.PrivateRepositoriesInPlanCount);

            isOnFreePlan = this.WhenAny(x => x.Model.IsOnFreePlan, x => x.Value)
                .ToProperty(this, vm => vm.IsOnFreePlan);

            // This value comes from the model's Host, while the tooltip below checks Model.IsLocal
            // directly.
            isLocal = this.WhenAny(x => x.Model.Host.IsLocal, x => x.Value)
                .ToProperty(this, vm => vm.IsLocal);

            // The text is recomputed only when Login changes, and IsLocal and IsUser are read at
            // that moment, so a change to either of them alone does not refresh it. For a login
            // "foo" that is neither local nor the user, this yields "repositories in foo".
            toolTip = this.WhenAny(x => x.Model.Login, x => x.Value)
                .Select((name) =>
                    {
                        if (Model.IsLocal)
                        {
                            return "local repositories";
                        }

                        if (Model.IsUser)
                        {
                            return "repositories in your account";
                        }

                        return "repositories in " + name;
                    })
                .ToProperty(this, vm => vm.ToolTip);

            // Passing each helper to d ties its subscription to activation, so it is disposed when
            // the view is deactivated.
            this.WhenActivated(d =>
            {
                d(avatar);
                d(login);
                d(ownedPrivateRepositoryCount);
                d(privateRepositoriesInPlanCount);
                d(isOnFreePlan);
                d(isLocal);
                d(toolTip);
            });
        }

        private readonly ObservableAsPropertyHelper<object> avatar;
        public object Avatar { get { return avatar.Value; } }

        private readonly ObservableAsPropertyHelper<string> login;
        public string Login { get { return login.Value; } }

        public IAccount Model { get; private set; }

        private readonly ObservableAsPropertyHelper<string> toolTip;
        private readonly ObservableAsPropertyHelper<bool> isOnFreePlan;
        public bool IsOnFreePlan { get { return isOnFreePlan.Value; } }

        private readonly ObservableAsPropertyHelper<bool> isLocal;
        public bool IsLocal { get { return isLocal.Value; } }

        private readonly ObservableAsPropertyHelper<int> ownedPrivateRepositoryCount;
        public int OwnedPrivateRepositoryCount { get { return ownedPrivateRepositoryCount.Value; } }

        private readonly ObservableAsPropertyHelper<long> privateRepositoriesInPlanCount;
        public long PrivateRepositoriesInPlanCount { get { return privateRepositoriesInPlanCount.Value; } }

        public string ToolTip { get { return toolTip.Value; } }

        public bool IsSelected
        {
            get { return isSelected; }
            // PropertyChanged is raised only when the new value differs from the stored one.
            set { this.RaiseAndSetIfChanged(ref isSelected, value); }
        }

        public ReactiveUI.ViewModelActivator Activator { get; private set; }
    }
}
