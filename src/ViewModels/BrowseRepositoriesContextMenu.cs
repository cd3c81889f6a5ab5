/*
 * Builds a one-item context menu for browsing repositories, whose label follows the selected
 * repository tile and whose action opens that tile in the browser. The label stream is wired once
 * in the constructor from change notifications on SelectedRepositoryViewModel.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using GitHub.Models;
using GitHub.Helpers;
using ReactiveUI;
using System.Reactive.Linq;
using GitHub.Extensions;

namespace GitHub.ViewModels
{
    [Export(typeof(IBrowseRepositoriesContextMenu))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BrowseRepositoriesContextMenu : ReactiveObject, IBrowseRepositoriesContextMenu
    {
        readonly IBrowser browser;
        IBrowseRepositoriesRepositoryTileViewModel selectedRepositoryViewModel;

        [ImportingConstructor]
        public BrowseRepositoriesContextMenu(IBrowser browser)
        {
            this.browser = browser;
            Items = new List<MenuItem>();

            // With no selection a fixed label is shown; otherwise the tile supplies its
            // host-specific label.
            var label = this.WhenAny(x => x.SelectedRepositoryViewModel, x => x.Value)
                .Select(x => x == null ? "View on GitHub" : x.GetViewOnHostLabel());

            var viewOnHost = MenuItem.Create(label, Observable.Return(true), ViewOnHost);

            Items.Add(viewOnHost);
        }

        public IList<MenuItem> Items { get; private set; }

        public IBrowseRepositoriesRepositoryTileViewModel SelectedRepositoryViewModel
        {
            get { return selectedRepositoryViewModel; }
            // Raising the change here is what drives the WhenAny label stream.
            set { this.RaiseAndSetIfChanged(ref selectedRepositoryViewModel, value); }
        }

        public void ViewOnHost()
        {
            // Passes the current selection, which may be null.
            browser.ViewInBrowser(SelectedRepositoryViewModel);
        }
    }
}
