/*
 * File diff for Git LFS files whose media diff is loaded through an observable.
 */
using System;
using GitHub.Extensions;
using ReactiveUI;
using System.Reactive.Linq;

namespace GitHub.Models
{
    public interface IGitLfsDiff : IFileDiff
    {
        IObservable<IFileDiff> LoadMediaFileDiff();
    }
}
