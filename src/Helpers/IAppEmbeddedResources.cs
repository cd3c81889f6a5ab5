/*
 * Declares read-only access to one embedded resource, exposed as GitHubShell.
 */
namespace GitHub.Helpers
{
    public interface IAppEmbeddedResources
    {
        IEmbeddedResource GitHubShell { get; }
    }
}
