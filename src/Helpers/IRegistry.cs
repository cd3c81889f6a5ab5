/*
 * Exposes the current user's registry root as an IRegistryKey.
 */
namespace GitHub.Helpers
{
    public interface IRegistry
    {
        IRegistryKey CurrentUser { get; }
    }
}
