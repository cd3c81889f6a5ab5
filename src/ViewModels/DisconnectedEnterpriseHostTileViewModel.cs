/*
 * One shared enterprise tile for when no enterprise server is signed in. It has an empty account
 * list, no avatar, login or host model, and every flag false. The private constructor makes
 * Instance the only object of this class.
 */
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The enterprise tile while no enterprise server is signed in to: no accounts and no host.
    /// </summary>
    public class DisconnectedEnterpriseHostTileViewModel : ReactiveObject, IDashboardHostTileViewModel
    {
        public static readonly IDashboardHostTileViewModel Instance = new DisconnectedEnterpriseHostTileViewModel();

        DisconnectedEnterpriseHostTileViewModel()
        {
            // Created once and never filled here, so views bound to Accounts get an empty list
            // rather than null.
            Accounts = new ReactiveList<IDashboardAccountTileViewModel>();
        }

        public ReactiveList<IDashboardAccountTileViewModel> Accounts { get; private set; }
        public object Avatar { get { return null; } }
        public bool IsGitHub { get { return false; } }
        public bool IsLoggedIn { get { return false; } }
        public bool IsLoggingIn { get { return false; } }
        public bool IsLocal { get { return false; } }
        public string Login { get { return null; } }
        public string Title { get { return "Enterprise"; } }
        public IRepositoryHost Model { get { return null; } }
    }
}
