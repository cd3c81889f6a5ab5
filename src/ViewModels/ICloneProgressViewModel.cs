/*
 * Disposable clone progress display: progress text and value, repository name, a text-visibility
 * flag and an options menu.
 */
using System;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface ICloneProgressViewModel : IDisposable
    {
        string CloneProgressText { get; }
        int CloneProgressValue { get; }
        string RepositoryName { get; }
        bool ShowProgressText { get; }
        OptionsMenu OptionsMenuViewModel { get; }
    }
}
