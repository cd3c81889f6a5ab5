using GitHub.Models;

namespace GitHub.Plugins
{
    /// <summary>
    /// Hands each repository added to the list to every repository handler.
    /// </summary>
    public interface IPluginManager
    {
        void OnRepositoryAdded(IRepositoryModel repository);
    }
}
