/*
 * Shows a caption and message while an observable progress task runs, returning an observable of
 * Unit.
 */
using System;
using System.Reactive;
using GitHub.Helpers;

namespace GitHub.ViewModels
{
    public interface IProgressViewModel
    {
        bool IsShowing { get; }
        IObservable<Unit> Show(IObservable<ProgressResult> task, string progressCaption, string progressMessage);
    }
}
