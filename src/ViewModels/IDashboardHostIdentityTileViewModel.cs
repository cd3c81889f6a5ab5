/*
 * Exposes an identity's avatar and login for a dashboard tile, plus the identity itself.
 */
using GitHub.Models;

namespace GitHub.ViewModels
{
    public interface IDashboardHostIdentityTileViewModel
    {
        object Avatar { get; }
        string Login { get; }
        IIdentity Model { get; }
    }
}
