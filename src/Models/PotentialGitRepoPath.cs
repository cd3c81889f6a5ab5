using System;
using System.ComponentModel.Composition;
using System.IO;
using LibGit2Sharp;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// A tree of the repositories found on disk, offered for adding to the list. The exported node
    /// is the root (no directory); each path added becomes a node under the node whose directory
    /// holds it, and every node below the root is also in the root's AllChildren.
    /// </summary>
    [Export(typeof(IPotentialGitRepoPath))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PotentialGitRepoPath : ReactiveObject, IPotentialGitRepoPath
    {
        string name;
        bool? isSelected;
        bool isExpanded = true;

        public PotentialGitRepoPath()
        {
            AllChildren = new ReactiveList<PotentialGitRepoPath>();
            Children = new ReactiveList<PotentialGitRepoPath>();
        }

        PotentialGitRepoPath(PotentialGitRepoPath parent, string directory) : this()
        {
            Parent = parent;
            Directory = directory;
            Name = Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            DotGitPath = Path.Combine(directory, ".git");
            IsGitRepo = System.IO.Directory.Exists(DotGitPath) || File.Exists(DotGitPath);
            // A found repository is offered checked.
            isSelected = IsGitRepo;
        }

        public ReactiveList<PotentialGitRepoPath> AllChildren { get; private set; }
        public ReactiveList<PotentialGitRepoPath> Children { get; private set; }
        public PotentialGitRepoPath Parent { get; private set; }

        public string Name
        {
            get { return name; }
            set { this.RaiseAndSetIfChanged(ref name, value); }
        }

        public bool? IsSelected
        {
            get { return isSelected; }
            set { this.RaiseAndSetIfChanged(ref isSelected, value); }
        }

        public string Directory { get; private set; }
        public string DotGitPath { get; private set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { this.RaiseAndSetIfChanged(ref isExpanded, value); }
        }

        public bool IsGitRepo { get; private set; }

        /// <summary>
        /// True when git can open the repository.
        /// </summary>
        public bool IsValidRepo()
        {
            return Directory != null && Repository.IsValid(Directory);
        }

        public void Add(string path)
        {
            var node = AddBelow(path);
            if (node != null)
                AllChildren.Add(node);
        }

        PotentialGitRepoPath AddBelow(string path)
        {
            foreach (var child in Children)
            {
                if (string.Equals(child.Directory, path, StringComparison.OrdinalIgnoreCase))
                    return null;
                if (path.StartsWith(child.Directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    var added = child.AddBelow(path);
                    if (added != null)
                        child.AllChildren.Add(added);
                    return added;
                }
            }

            var node = new PotentialGitRepoPath(this, path);
            Children.Add(node);
            return node;
        }
    }
}
