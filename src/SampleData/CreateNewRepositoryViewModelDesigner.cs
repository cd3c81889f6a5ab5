/*
 * Sample ICreateNewRepositoryViewModel whose constructor fixes one state: a base repository path,
 * a repository name, the full path they form, and flags saying the repository can be created and
 * comes from a dropped directory. The commands, validators, gitignore templates,
 * SafeRepositoryName and ChildRepositoryPath are never assigned, so they stay null. DropDirectory
 * throws NotImplementedException.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Security;
using GitHub.IO;
using GitHub.Validation;
using ReactiveUI;
using GitHub.Primitives;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class CreateNewRepositoryViewModelDesigner : ICreateNewRepositoryViewModel
    {
        public CreateNewRepositoryViewModelDesigner()
        {
            // FullPath is assigned directly rather than computed from the other two. It matches
            // BaseRepositoryPath joined with RepositoryName only because the literals agree, so
            // change all three together.
            BaseRepositoryPath = @"c:\fake\repos";
            IsCreatingFromDroppedDirectory = true;
            CanCreateRepository = true;
            FullPath = @"c:\fake\repos\my-repo";
            RepositoryName = "my-repo";
        }

        public IGitIgnoreTemplatesViewModel GitIgnoreTemplates { get; set; }

        public ReactivePropertyValidator RepositoryNameChangeValidator { get; private set; }

        public string SafeRepositoryName { get; private set; }

        public void DropDirectory(IDirectory directory)
        {
            throw new NotImplementedException();
        }

        public ReactiveCommand<Unit> CreateNewRepository { get; set; }

        public ReactiveCommand<object> BrowseRepositoryPath { get; set; }

        public ReactiveCommand<Unit> Reset { get; private set; }

        public string BaseRepositoryPath { get; set; }

        public ReactivePropertyValidator BaseRepositoryPathValidator { get; set; }

        public bool IsCreatingFromDroppedDirectory { get; set; }

        public bool CanCreateRepository { get; private set; }

        public string ChildRepositoryPath { get; private set; }

        public string FullPath { get; private set; }

        public bool IsCreateInProgress { get; set; }

        public string RepositoryName { get; set; }

        public ReactivePropertyValidator RepositoryNameValidator { get; set; }
    }
}
