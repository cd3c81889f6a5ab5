/*
 * Item that is staged by relative path through an exclusive repository connection.
 */
using System;
using System.Reactive;

namespace GitHub.RepositoryConnections
{
    public interface IStageable
    {
        string RelativePath { get; }
        IObservable<Unit> Stage(IExclusiveRepositoryConnection repositoryConnection);
    }
}
