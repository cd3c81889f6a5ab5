/*
 * Selectable tile for one dashboard account. It exposes the avatar, login, tooltip and account
 * model, plus plan data: an int count of owned private repositories and a long count allowed by
 * the plan.
 */
using GitHub.Extensions;
using GitHub.Models;

namespace GitHub.ViewModels
{
    public interface IDashboardAccountTileViewModel :
        ISelectable
    {
        object Avatar { get; }
        string Login { get; }
        string ToolTip { get; }
        IAccount Model { get; }
        bool IsOnFreePlan { get; }
        int OwnedPrivateRepositoryCount { get; }
        long PrivateRepositoriesInPlanCount { get;  }
    }
}
