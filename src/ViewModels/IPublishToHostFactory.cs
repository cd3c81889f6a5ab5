/*
 * Builds a publish view model for one repository and host.
 */
using GitHub.Models;

namespace GitHub.ViewModels
{
    public interface IPublishToHostFactory
    {
        IPublishToHostViewModel CreateForHost(IRepositoryViewModel repository, IRepositoryHost host);
    }
}
