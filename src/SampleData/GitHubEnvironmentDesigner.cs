/*
 * Sample GitHubEnvironment that passes a new OperatingSystemInfo to the base constructor and adds
 * nothing else.
 */
using System.Diagnostics.CodeAnalysis;
using GitHub.IO;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class GitHubEnvironmentDesigner : GitHubEnvironment
    {
        public GitHubEnvironmentDesigner()
            : base(new OperatingSystemInfo())
        {
        }
    }
}
