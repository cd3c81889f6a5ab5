/*
 * Tile for one hosted repository: the GitHub repository model, names, icon, web page link and
 * whether a local clone exists.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Models.Repositories;
using GitHub.Primitives;
using GitHub.UI;
using GitHub.ViewModels;
using Octokit;
using ReactiveUI;
using Splat;
using GitHub.Services;

namespace GitHub.ViewModels
{
    public interface IBrowseRepositoriesRepositoryTileViewModel : IReactiveNotifyPropertyChanged
    {
        bool HasLocalClone { get; }
        int Id { get; }
        GitHubRepository Model { get; }
        string Name { get; }
        string NameWithOwner { get; }
        Octicon Icon { get; }

        /// <summary>
        /// Command that refreshes the HasLocalClone state.
        /// </summary>
        ReactiveCommand<object> RefreshHasLocalCloneCommand { get; }
        Uri WebPageUrl { get; }
        /// <summary>
        /// Update takes a newer GitHubRepository for this tile.
        /// </summary>
        void Update(GitHubRepository model);
    }
}
