/*
 * Presents the shared repository-host collection as dashboard tiles and tracks which tile the user
 * has selected. It creates one DashboardHostTileViewModel for each host that reports IsGitHub.
 */
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;
using System.ComponentModel.Composition;
using System.Linq;

namespace GitHub.ViewModels
{
    [Export(typeof(IDashboardHostsViewModel))]
    public class DashboardHostsViewModel : ReactiveObject, IDashboardHostsViewModel
    {
        IDashboardHostTileViewModel selectedHost;

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardHostsViewModel"/> class.
        /// </summary>
        /// <param name="model">The backing model from which to create the individual tile view models.</param>
        [ImportingConstructor]
        public DashboardHostsViewModel(IRepositoryHostCollection model, IAppContext appContext)
        {
            Ensure.ArgumentNotNull(model, "model");
            Ensure.ArgumentNotNull(appContext, "appContext");

            Model = model;
            // LINQ Where filters the model before the tiles are derived, so only hosts whose
            // IsGitHub is true get a tile. Each tile is built from its host and the shared
            // appContext.
            HostTiles = model.Where(host => host.IsGitHub).CreateDerivedCollection<IRepositoryHost, IDashboardHostTileViewModel>(host => new DashboardHostTileViewModel(host, appContext));
        }

        /// <inheritdoc/>
        public IReactiveCollection<IDashboardHostTileViewModel> HostTiles { get; private set; }

        /// <inheritdoc/>
        public IRepositoryHostCollection Model { get; private set; }

        /// <inheritdoc/>
        public IDashboardHostTileViewModel SelectedHost
        {
            get { return selectedHost; }
            // A change notification is raised only when a different tile is assigned, which lets
            // the view bind its selection here.
            set { this.RaiseAndSetIfChanged(ref selectedHost, value); }
        }
    }
}
