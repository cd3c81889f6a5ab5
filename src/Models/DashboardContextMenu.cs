/*
 * Builds the dashboard's context menu for the selected repository as a fixed list of seven
 * MenuItems, each bound to an action method. OnOpened sets each item's enabled state from the
 * selected repository's local and cloning status, addressing items by index, so the order in the
 * constructor must match it. Each action reads dashboard.SelectedRepository at the moment it runs,
 * and most return without effect when nothing is selected.
 */
using System;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;

namespace GitHub.Models
{
    public class DashboardContextMenu : SelectionCollectionHelper<MenuItem>
    {
        readonly IAppContext appContext;
        readonly IDashboardViewModel dashboard;
        readonly IUserSettings settings;
        readonly Lazy<IDialogManager> dialogManager;

        public DashboardContextMenu(IAppContext appContext, IDashboardViewModel dashboard)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");
            Ensure.ArgumentNotNull(dashboard, "dashboard");

            this.appContext = appContext;
            this.dashboard = dashboard;

            settings = appContext.Get<IUserSettings>();
            dialogManager = appContext.GetLazy<IDialogManager>();

            // These positions 0 to 6 are what OnOpened indexes into; reordering or inserting items
            // means updating OnOpened too.
            Items.Add(new MenuItem { Name = "open", Action = Open });
            Items.Add(new MenuItem { Name = "clone", Action = Clone });
            Items.Add(new MenuItem { Name = "clone to...", Action = CloneTo });
            Items.Add(new MenuItem { Name = "view on github", Action = ViewOnGitHub });
            Items.Add(new MenuItem { Name = "open in explorer", Action = OpenInExplorer });
            Items.Add(new MenuItem { Name = "open a shell here", Action = OpenInCommandPrompt });
            Items.Add(new MenuItem { Name = "stop tracking this repo", Action = StopTracking });
        }

        public void Clone()
        {
            // Cloning applies only to GitHub repository models; other selections are ignored.
            // Plain Clone passes null to StartClone, while CloneTo passes the chosen folder.
            var repo = dashboard.SelectedRepository as IGitHubRepositoryModel;
            if (repo == null) return;
            repo.StartClone.Execute(null);
        }

        public void CloneTo()
        {
            var repo = dashboard.SelectedRepository as IGitHubRepositoryModel;
            if (repo == null) return;

            var baseRepoDirectory = settings.BaseRepositoryDirectory;
            // The base directory is created before browsing so the folder dialog can start there.
            // A null result from the dialog ends without cloning.
            appContext.OperatingSystem.CreateDirectory(baseRepoDirectory);
            var destinationDirectory = dialogManager.Value.BrowseForFolder(baseRepoDirectory, "Select Base Folder");
            if (destinationDirectory == null) return;

            repo.StartClone.Execute(destinationDirectory);
        }

        public void Open()
        {
            var repo = dashboard.SelectedRepository;
            if (repo == null) return;
            // Opening requires a completed local copy, which is the same rule OnOpened uses to
            // enable item 0.
            if (repo.IsCloning) return;
            if (!repo.HasLocal) return;
            dashboard.ShowRepository();
        }

        public void OnOpened()
        {
            var repo = dashboard.SelectedRepository;
            if (repo == null)
            {
                // With no selection every item is disabled.
                Items.ForEach(x => x.IsEnabled = false);
                return;
            }

            Items[0].IsEnabled = repo.HasLocal && !repo.IsCloning;
            Items[1].IsEnabled = !repo.HasLocal && !repo.IsCloning;
            Items[2].IsEnabled = !repo.HasLocal && !repo.IsCloning;
            Items[3].IsEnabled = repo.CanViewOnGitHub(appContext);
            // Item 3's label is also replaced for each repository, not only its enabled state.
            Items[3].Name = repo.GetViewOnGitHubLabel();
            Items[4].IsEnabled = repo.HasLocal;
            Items[5].IsEnabled = repo.HasLocal;
            Items[6].IsEnabled = repo.HasLocal;
        }

        public void OpenInExplorer()
        {
            var repo = dashboard.SelectedRepository;
            if (repo == null) return;
            repo.OpenInExplorer();
        }

        public void OpenInCommandPrompt()
        {
            var repo = dashboard.SelectedRepository;
            if (repo == null) return;

            var dir = repo.LocalWorkingDirectory;
            // A blank working directory leaves nowhere to start a shell, so nothing is launched.
            if (string.IsNullOrWhiteSpace(dir))
                return;

            var launcher = appContext.Get<IGitShellLauncher>();
            launcher.StartDefaultShell(dir);
        }

        public void StopTracking()
        {
            var repo = dashboard.SelectedRepository;
            if (repo == null) return;
            dashboard.StopTracking(repo);
        }

        public void ViewOnGitHub()
        {
            appContext.Get<IBrowser>().ViewInBrowser(dashboard.SelectedRepository);
        }
    }
}
