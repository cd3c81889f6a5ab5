using System;

namespace GitHub.ViewModels
{
    using System.Diagnostics.CodeAnalysis;
    using System.Reactive;
    using GitHub.Models;
    using ReactiveUI;

    /// <summary>
    /// The main view of the Changes "step", which lets you view changes and create
    /// a new commit with your local working directory changes.
    /// </summary>
    public interface IChangesViewModel
    {
        /// <summary>
        /// The History view.
        /// </summary>
        [Obsolete("we don't need this in the view any more :hocho:")]
        IHistoryViewModel History { get; }

        /// <summary>
        /// The NewCommit verb view.
        /// </summary>
        INewCommitViewModel NewCommit { get; }

        /// <summary>
        /// Tells us whether we're showing the commit list or the new commit view.
        /// </summary>
        bool ShowCommitList { get; }

        /// <summary>
        /// Causes the UI to switch to show the new commit view.
        /// </summary>
        ReactiveCommand<Unit> ShowNewCommitView { get; }

        /// <summary>
        /// Refreshes both the New Commit tab and the Commit list.
        /// </summary>
        ReactiveCommand<Unit> Refresh { get; }
    }
}
