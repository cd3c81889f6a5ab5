using System.Collections.Generic;

namespace GitHub.IO
{
    public interface IDeveloperEnvironment
    {
        /// <summary>
        /// The folders of the developer tools (compilers, MSBuild, Visual Studio tools) present
        /// on this machine.
        /// </summary>
        IEnumerable<string> GetPaths();
    }
}
