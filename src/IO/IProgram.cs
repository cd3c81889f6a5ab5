using Octokit;

namespace GitHub.IO
{
    public interface IProgram
    {
        /// <summary>
        /// The folder the program's assembly was loaded from; the packages ship there.
        /// </summary>
        string ExecutingAssemblyDirectory { get; }

        /// <summary>
        /// The name and version sent to the hosting service.
        /// </summary>
        ProductHeaderValue ProductHeader { get; }
    }
}
