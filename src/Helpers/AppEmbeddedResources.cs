/*
 * Exports, as one shared part, a handle to the embedded shell.ps1 script; each GitHubShell read
 * creates a new handle.
 */
using System.ComponentModel.Composition;

namespace GitHub.Helpers
{
    [Export(typeof(IAppEmbeddedResources))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AppEmbeddedResources : IAppEmbeddedResources
    {
        public IEmbeddedResource GitHubShell
        {
            get { return new EmbeddedResource(typeof(AppEmbeddedResources).Assembly, "GitHub.Resources.shell.ps1"); }
        }
    }
}
