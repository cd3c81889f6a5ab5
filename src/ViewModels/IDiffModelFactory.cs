/*
 * Loads an observable file diff for either a committed or an uncommitted file.
 */
using System;
using GitHub.Models;

namespace GitHub.ViewModels
{
    public interface IDiffModelFactory
    {
        IObservable<IFileDiff> LoadDiff(CommittedFile committedFile);
        IObservable<IFileDiff> LoadDiff(UncommittedFile uncommittedFile);
    }
}
