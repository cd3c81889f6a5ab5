using LibGit2Sharp;

namespace GitHub.Primitives
{
    /// <summary>
    /// Where a repository lives on disk: its .git folder and its working directory (null for a
    /// bare repository). <see cref="Unknown"/> stands for a path that is no repository.
    /// </summary>
    public class RepositoryLocation
    {
        public static readonly RepositoryLocation Unknown = new RepositoryLocation(null, null);

        RepositoryLocation(string dotGitPath, string workingDirectory)
        {
            DotGitPath = dotGitPath;
            WorkingDirectory = workingDirectory;
        }

        public string DotGitPath { get; private set; }
        public string WorkingDirectory { get; private set; }

        public bool Resolved
        {
            get { return DotGitPath != null; }
        }

        /// <summary>
        /// Opens the repository at <paramref name="path"/> (its working directory or its .git
        /// folder); throws a LibGit2SharpException when there is none.
        /// </summary>
        public static RepositoryLocation Resolve(string path)
        {
            using (var repository = new Repository(path))
            {
                return new RepositoryLocation(repository.Info.Path, repository.Info.WorkingDirectory);
            }
        }
    }
}
