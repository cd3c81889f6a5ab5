/*
 * Dashboard tile for one repository host. It gives a reactive list of account tiles, an avatar,
 * login and title, flags for GitHub, local, logged-in and logging-in states, and the host model.
 */
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IDashboardHostTileViewModel :
        IReactiveObject
    {
        ReactiveList<IDashboardAccountTileViewModel> Accounts { get;  }
        object Avatar { get; }
        bool IsGitHub { get; }
        bool IsLoggedIn { get; }
        bool IsLoggingIn { get; }
        bool IsLocal { get; }
        string Login { get; }
        string Title { get; }
        IRepositoryHost Model { get; }
    }
}
