/*
 * Sample account tile view model built from a login name. The two-argument constructor creates an
 * AccountDesigner for that name and reuses its avatar. It then fixes the plan figures: a paid plan
 * with five owned private repositories out of ten allowed. The parameterless constructor leaves
 * every property at its default.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Security;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Validation;
using Octokit;
using ReactiveUI;
using GitHub.Primitives;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class DashboardAccountTileViewModelDesigner : ReactiveObject, IDashboardAccountTileViewModel
    {
        public DashboardAccountTileViewModelDesigner ()
        {
        }

        public DashboardAccountTileViewModelDesigner(string name, bool isSelected = false)
        {
            Login = name;
            Model = new AccountDesigner(name);
            // Avatar is read from Model after Model is assigned, so this line must stay below the
            // one that sets Model.
            Avatar = Model.Avatar;
            IsSelected = isSelected;
            IsOnFreePlan = false;
            OwnedPrivateRepositoryCount = 5;
            PrivateRepositoriesInPlanCount = 10;
        }

        public bool IsSelected { get; set; }

        public object Avatar { get; set; }

        public string Login { get; set; }

        public string ToolTip { get; set; }

        public IAccount Model { get; set; }

        public bool IsOnFreePlan { get; private set; }

        public int OwnedPrivateRepositoryCount { get; private set; }

        public long PrivateRepositoriesInPlanCount { get; private set; }
    }
}
