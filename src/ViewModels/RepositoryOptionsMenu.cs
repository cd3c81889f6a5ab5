using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The repository's tools menu: undo the most recent commit, delete the current branch, the
    /// repository settings, open the working directory in Explorer or the Git Shell, and view the
    /// repository on its host.
    /// </summary>
    public class RepositoryOptionsMenu : MenuViewModel
    {
        readonly IRepositoryViewModel repositoryViewModel;
        readonly IGitShellLauncher shellLauncher;
        readonly IBrowser browser;

        public RepositoryOptionsMenu(IRepositoryViewModel repositoryViewModel, IGitClient gitClient, IGitShellLauncher shellLauncher, IBrowser browser)
        {
            Ensure.ArgumentNotNull(repositoryViewModel, "repositoryViewModel");
            Ensure.ArgumentNotNull(gitClient, "gitClient");
            Ensure.ArgumentNotNull(shellLauncher, "shellLauncher");
            Ensure.ArgumentNotNull(browser, "browser");

            this.repositoryViewModel = repositoryViewModel;
            this.shellLauncher = shellLauncher;
            this.browser = browser;

            var repository = repositoryViewModel.Model;
            var hasLocal = repository.WhenAny(x => x.HasLocal, x => x.Value).ObserveOn(RxApp.MainThreadScheduler);
            var viewOnHostText = repository.WhenAny(x => x.IsHosted, x => x.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(_ => repository.GetViewOnHostLabel());
            var canViewOnHost = repository.WhenAny(x => x.CanViewOnHost, x => x.Value);

            // The insertion order is the order of the menu; dividers separate the git actions, the
            // settings and the ways to open the repository elsewhere.
            MenuItems.Items.Add(UndoLatestCommitMenuItem.Create(repositoryViewModel, gitClient));
            MenuItems.Items.Add(DeleteCurrentBranchMenuItem.Create(repositoryViewModel, gitClient));
            MenuItems.Items.Add(new DividerMenuItem());
            MenuItems.Items.Add(MenuItem.Create("Repository settings…", repositoryViewModel.ShowSettings));
            MenuItems.Items.Add(new DividerMenuItem());
            MenuItems.Items.Add(MenuItem.Create("Open in Explorer", hasLocal, OpenInExplorer));
            MenuItems.Items.Add(MenuItem.Create("Open in Git Shell", hasLocal, OpenInGitShell));
            MenuItems.Items.Add(MenuItem.Create(viewOnHostText, canViewOnHost, ViewOnHost));
        }

        void OpenInExplorer()
        {
            repositoryViewModel.Model.OpenInExplorer();
        }

        void OpenInGitShell()
        {
            var workingDirectory = repositoryViewModel.Model.LocalWorkingDirectory;
            if (string.IsNullOrWhiteSpace(workingDirectory))
                return;

            shellLauncher.StartDefaultShell(workingDirectory);
        }

        void ViewOnHost()
        {
            browser.ViewInBrowser(repositoryViewModel.Model);
        }
    }
}
