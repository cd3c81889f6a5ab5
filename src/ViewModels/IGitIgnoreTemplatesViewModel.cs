/*
 * Gitignore template picker. It holds a reactive item list and a read-only selection, with
 * commands that load templates and report progress, save the selection, and select a default.
 */
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IGitIgnoreTemplatesViewModel
    {
        ReactiveList<IGitIgnoreTemplate> Items { get; }
        IGitIgnoreTemplate SelectedItem { get; }

        IReactiveCommand<ProgressResult> LoadTemplates { get; }
        IReactiveCommand<System.Reactive.Unit> SaveSelected { get; }
        IReactiveCommand<System.Reactive.Unit> SelectDefault {get; }
    }
}
