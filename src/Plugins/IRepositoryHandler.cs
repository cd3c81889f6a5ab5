/*
 * Plugin hook called with a repository when it is added.
 */
using System.Diagnostics.CodeAnalysis;
using GitHub.Models;
using System.Reactive;

namespace GitHub.Plugins
{
    public interface IRepositoryHandler
    {
        void OnRepositoryAdded(IRepositoryModel repository);
    }
}
