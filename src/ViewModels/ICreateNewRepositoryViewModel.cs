/*
 * Contract for creating a new repository from a name and a base path. Validators cover both inputs
 * and name changes. The child path, full path and SafeRepositoryName are read-only. Commands
 * create, browse and reset, and a gitignore templates view model comes along.
 */
using GitHub.IO;
using GitHub.Validation;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface ICreateNewRepositoryViewModel
    {
        ReactiveCommand<System.Reactive.Unit> CreateNewRepository { get; }
        ReactiveCommand<object> BrowseRepositoryPath { get; }
        ReactiveCommand<System.Reactive.Unit> Reset { get; }

        string RepositoryName { get; set; }
        ReactivePropertyValidator RepositoryNameValidator { get; }
        string BaseRepositoryPath { get; set; }
        string ChildRepositoryPath { get; }
        string FullPath { get; }
        ReactivePropertyValidator BaseRepositoryPathValidator { get; }
        bool IsCreatingFromDroppedDirectory { get; }
        bool CanCreateRepository { get; }
        bool IsCreateInProgress { get; }
        IGitIgnoreTemplatesViewModel GitIgnoreTemplates { get; }
        ReactivePropertyValidator RepositoryNameChangeValidator { get; }
        /// <summary>
        /// Read-only beside the settable RepositoryName, so callers set the raw name and read this
        /// value back.
        /// </summary>
        string SafeRepositoryName { get; }

        /// <summary>
        /// Takes a directory from the GitHub.IO abstraction rather than a path string.
        /// </summary>
        void DropDirectory(IDirectory directory);
    }
}
