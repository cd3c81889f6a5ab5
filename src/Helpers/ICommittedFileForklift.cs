/*
 * Declares two observable queries over a commit within a repository. One yields a read-only list
 * of CommittedFileViewModel, and the other yields an int file count.
 */
using System;
using System.Collections.Generic;
using GitHub.Models;
using GitHub.Services;
using GitHub.ViewModels;
using System.Windows.Threading;
using GitHub.RepositoryConnections;
using System.Reactive.Linq;

namespace GitHub.Helpers
{
    public interface ICommittedFileForklift
    {
        IObservable<IReadOnlyList<CommittedFileViewModel>> LiftIncludedFiles(ICommitModel commit, IRepositoryModel repository);

        IObservable<int> GetFileCount(ICommitModel commit, IRepositoryModel repository);
    }
}
