/*
 * Builds a repository host for a given host address.
 */
namespace GitHub.Models
{
    public interface IRepositoryHostFactory
    {
        IRepositoryHost Create(HostAddress hostAddress);
    }
}
