/*
 * Tree node for a directory scan for Git repositories, holding parent and child lists, selection
 * and expansion state.
 */
using ReactiveUI;

namespace GitHub.Models
{
    public interface IPotentialGitRepoPath : IReactiveNotifyPropertyChanged
    {
        ReactiveList<PotentialGitRepoPath> AllChildren { get; }
        ReactiveList<PotentialGitRepoPath> Children { get; }
        PotentialGitRepoPath Parent { get; }
        string Name { get; set; }
        /// <summary>
        /// Nullable, so the selection has three possible values.
        /// </summary>
        bool? IsSelected { get; }
        string Directory { get; }
        string DotGitPath { get; }
        bool IsExpanded { get; }
        bool IsGitRepo { get; }

        void Add(string path);
    }
}
