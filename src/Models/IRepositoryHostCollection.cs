/*
 * A reactive collection of repository hosts that singles out the GitHub host and the local
 * repositories host.
 */
namespace GitHub.Models
{
    public interface IRepositoryHostCollection : ReactiveUI.IReactiveCollection<IRepositoryHost>
    {
        IRepositoryHost GitHubHost { get; }
        IRepositoryHost LocalRepositoriesHost { get; }
        void Add(IRepositoryHost repositoryHost);
        bool Remove(IRepositoryHost repositoryHost);
    }
}
