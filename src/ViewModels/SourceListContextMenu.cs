/*
 * Builds the single shared context menu for a source-list repository: four menu items whose labels
 * and enabled states follow whichever repository is currently selected. Setting
 * SelectedRepositoryViewModel feeds SelectedRepository, which is the view model's Model or null.
 * Each item's stream re-subscribes to the new repository with Switch, so property changes on the
 * previously selected repository stop affecting the menu. The actions read SelectedRepository when
 * invoked and hand work to the shell launcher, the browser, the tracked repository list or the
 * model itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;
using GitHub.Extensions;

namespace GitHub.ViewModels
{
    [Export(typeof(ISourceListContextMenu))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SourceListContextMenu : ReactiveObject, ISourceListContextMenu
    {
        readonly IGitShellLauncher shellLauncher;
        readonly IBrowser browser;
        readonly ITrackedRepositories trackedRepositories;
        /// <summary>
        /// Backing field, written through the SelectedRepositoryViewModel setter so the change
        /// notification drives the selectedRepository stream.
        /// </summary>
        ISourceListRepositoryViewModel selectedRepositoryViewModel;

        /// <summary>
        /// The list of <see cref="MenuItem"/>s valid for a source list.
        /// </summary>
        public IList<MenuItem> Items
        {
            get;
            private set;
        }

        /// <summary>
        /// The repository for which to show a context menu.
        /// </summary>
        public ISourceListRepositoryViewModel SelectedRepositoryViewModel
        {
            get { return selectedRepositoryViewModel; }
            set { this.RaiseAndSetIfChanged(ref selectedRepositoryViewModel, value); }
        }

        /// <summary>
        /// The repository for which to show a context menu, as an <see cref="IRepositoryModel"/>.
        /// </summary>
        public IRepositoryModel SelectedRepository
        {
            get { return selectedRepository.Value; }
        }
        /// <summary>
        /// Derived from SelectedRepositoryViewModel in the constructor; it is null while nothing is
        /// selected.
        /// </summary>
        readonly ObservableAsPropertyHelper<IRepositoryModel> selectedRepository;

        [ImportingConstructor]
        public SourceListContextMenu(IGitShellLauncher shellLauncher, IBrowser browser, ITrackedRepositories trackedRepositories)
        {
            Ensure.ArgumentNotNull(shellLauncher, "shellLauncher");
            Ensure.ArgumentNotNull(browser, "browser");
            Ensure.ArgumentNotNull(trackedRepositories, "trackedRepositories");

            this.shellLauncher = shellLauncher;
            this.browser = browser;
            this.trackedRepositories = trackedRepositories;

            // Maps the selected view model to its Model, or to null for no selection; ToProperty
            // raises change notifications for SelectedRepository, which every item stream below
            // observes.
            selectedRepository = this.WhenAny(x => x.SelectedRepositoryViewModel, x => x.Value)
                .Select(x => x != null ? x.Model : null)
                .ToProperty(this, x => x.SelectedRepository);

            Items = new List<MenuItem>();

            // For a selected repository the label is recomputed each time its IsHosted changes,
            // marshalled to the main thread; with no selection it is the fixed text "View on
            // GitHub".
            var viewOnHostText = this.WhenAny(x => x.SelectedRepository, x => x.Value)
                                     .Select(repo => repo != null ?
                                        repo.WhenAny(x => x.IsHosted, x => x.Value).ObserveOn(RxApp.MainThreadScheduler).Select(_ => repo.GetViewOnHostLabel()) :
                                        Observable.Return("View on GitHub")).Switch();

            // Enabled only while the selected repository reports CanViewOnHost, and false when
            // nothing is selected.
            var viewOnHostEnabled = this.WhenAny(x => x.SelectedRepository, x => x.Value)
                                        .Select(repo => repo != null ?
                                            repo.WhenAny(x => x.CanViewOnHost, x => x.Value) :
                                            Observable.Return(false)).Switch();

            var viewOnHost = MenuItem.Create(viewOnHostText, viewOnHostEnabled, ViewOnHost);

            // One stream shared by the Explorer, shell and remove items, so all three are enabled
            // only when the selected repository has a local copy (HasLocal).
            var hasLocalEnabled = this.WhenAny(x => x.SelectedRepository, x => x.Value)
                                      .Select(repo => repo != null ?
                                          repo.WhenAny(x => x.HasLocal, x => x.Value).ObserveOn(RxApp.MainThreadScheduler) :
                                          Observable.Return(false)).Switch();

            var openInExplorer = MenuItem.Create("Open in Explorer", hasLocalEnabled, OpenInExplorer);
            var openInShell = MenuItem.Create("Open in Git Shell", hasLocalEnabled, OpenInCommandPrompt);
            // Unlike the other items, which take method groups, Remove is wrapped in a lambda that
            // ignores its single argument.
            var remove = MenuItem.Create("Remove", hasLocalEnabled, _ => Remove());

            // Items keeps this insertion order: view on host, open in Explorer, open in shell,
            // remove.
            Items.Add(viewOnHost);
            Items.Add(openInExplorer);
            Items.Add(openInShell);
            Items.Add(remove);
        }

        /// <summary>
        /// Launches Windows Explorer at the repository's local working directory.
        /// </summary>
        public void OpenInExplorer()
        {
            if (SelectedRepository == null)
                return;

            SelectedRepository.OpenInExplorer();
        }

        /// <summary>
        /// Launches a command prompt at the repository's local working directory.
        /// </summary>
        public void OpenInCommandPrompt()
        {
            if (SelectedRepository == null)
                return;

            var cwd = SelectedRepository.LocalWorkingDirectory;

            // Nothing is launched when the working directory is null, empty or only whitespace.
            if (string.IsNullOrWhiteSpace(cwd))
                return;

            shellLauncher.StartDefaultShell(cwd);
        }

        /// <summary>
        /// Removes the repository.
        /// </summary>
        public IObservable<Unit> Remove()
        {
            // With no selection this returns an observable that yields one Unit, so a subscriber
            // still gets a result without the tracked list being touched.
            if (SelectedRepository == null)
                return Observable.Return(Unit.Default);

            return trackedRepositories.Remove(SelectedRepository);
        }

        /// <summary>
        /// Opens the repository's remote on the host's web interface.
        /// </summary>
        public void ViewOnHost()
        {
            browser.ViewInBrowser(SelectedRepository);
        }
    }
}
