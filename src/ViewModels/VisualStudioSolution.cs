/*
 * Pairs a solution path relative to the repository with its absolute path, which is joined once at
 * construction: C:\repo plus src\App.sln gives C:\repo\src\App.sln.
 */
using System.IO;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class VisualStudioSolution : ReactiveObject
    {
        // Relative to the repository path
        public string RelativePath { get; private set; }
        public string FullName { get; private set; }

        public VisualStudioSolution(string file, string localWorkingDirectory)
        {
            RelativePath = file;
            FullName = Path.Combine(localWorkingDirectory, file);
        }
    }
}
