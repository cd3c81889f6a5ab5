/*
 * Declares management of a repository list. It offers a synchronous check of whether a path is a
 * git repository, and observable calls to add one repository by path or model, add several
 * directories at once, and remove a repository model.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.RepositoryConnections;
using GitHub.Services;

namespace GitHub.Helpers
{
    public interface ISourceList
    {
        bool IsPathGitRepository(string path);
        IObservable<Unit> AddRepository(string path);
        IObservable<Unit> AddRepository(IRepositoryModel repository);
        IObservable<Unit> AddRepositories(ICollection<string> directories);
        IObservable<Unit> RemoveRepository(IRepositoryModel repository);
    }
}
