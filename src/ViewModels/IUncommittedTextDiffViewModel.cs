/*
 * Text diff with per-line inclusion: a command updates the include flag, observables signal
 * recalculation and margin redraws, and UpdateAllLines takes one flag for all lines.
 */
using System;
using System.Reactive;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IUncommittedTextDiffViewModel : ITextDiffViewModel
    {
        ReactiveCommand<object> UpdateIncludeFlag { get; }
        IObservable<bool?> RecalculateInclude { get; }
        IObservable<Unit> RedrawMargin { get; }
        void UpdateAllLines(bool includeAllLines);
        bool IsPartiallySelected { get; }
    }
}
