/*
 * View model for adding an existing local repository. It holds the chosen path, validators for the
 * path and for it being a Git repository, and commands to add, reset, browse or switch to the
 * create tab.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.ViewModels;
using GitHub.Models.Repositories;
using GitHub.Services;
using GitHub.Validation;
using ReactiveUI;
using System.Reactive.Disposables;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace GitHub.ViewModels
{
    public interface IAddLocalRepositoryViewModel
    {
        string FullPath { get; }
        ReactivePropertyValidator FullPathValidator { get; }
        ReactivePropertyValidator IsGitRepositoryValidator { get; }

        ReactiveCommand<Unit> Add { get; }

        ReactiveCommand<Unit> SwitchToCreateTab { get; }
        ReactiveCommand<Unit> Reset { get; }
        ReactiveCommand<Unit> BrowsePath { get; }
    }
}
