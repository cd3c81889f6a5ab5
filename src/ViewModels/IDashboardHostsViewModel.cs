/*
 * Pairs the repository host collection with a reactive list of host tiles and the selected tile.
 */
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IDashboardHostsViewModel
    {
        IReactiveCollection<IDashboardHostTileViewModel> HostTiles { get; }
        IRepositoryHostCollection Model { get; }
        IDashboardHostTileViewModel SelectedHost { get; set; }
    }
}
