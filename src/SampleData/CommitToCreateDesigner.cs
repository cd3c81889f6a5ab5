/*
 * Builds a sample pending commit for a given repository view model, with a fixed title,
 * description and five changed files. Each file is created against the repository model and uses
 * this object as its commit identity, so the files and the commit refer back to each other. All
 * the action methods do nothing, and CreateCommit yields null.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using GitHub.Models;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.SampleData
{
    public class CommitToCreateDesigner : ReactiveObject, ICommitToCreate, ICommitIdentity
    {
        /// <summary>
        /// The view model is dereferenced at once to read its Model, so a null argument throws
        /// here; the view model itself is not stored, and RepositoryViewModel stays null.
        /// </summary>
        public CommitToCreateDesigner(IRepositoryViewModel repositoryViewModel)
        {
            var model = repositoryViewModel.Model;
            IsLoadingChanges = false;
            HasChangesInWorkingDirectory = true;
            MessageTitle = "Items.Add some files";
            MessageDescription = "This commit fixes all of the things";

            // The files show one of each change kind: the renamed file also records its old path,
            // the new and deleted files are tagged, and the other two leave ChangeType null.
            var items = new List<IFile>
            {
                new FileDesigner(model, this, @"src/guideguide.xml"),
                new FileDesigner(model, this, @"src/guideguide.jsx") { ChangeType = "renamed", OldRelativePath = "src/notguide.jsx" },
                new FileDesigner(model, this, "src/assets/btnItems.AddDown.png") { ChangeType = "new" },
                new FileDesigner(model, this, "src/assets/btnClearDisable.png") { ChangeType = "deleted" },
                new FileDesigner(model, this, "src/assets/btnDeleteDown.png"),
            };

            // The five files go only to LoadFinished, whose body is empty, so ChangedFiles, Files
            // and SelectedFile remain null and SelectedFileCount stays 0.
            LoadFinished(items);
        }

        public IEnumerable<IFile> ChangedFiles { get; private set; }
        public IFile SelectedFile { get; private set; }
        public void AddFile(IFile file)
        {
        }

        public void RemoveFile(IFile file)
        {
        }

        public int ParentCount { get; private set; }
        public Sha Sha { get; private set; }
        public IRepositoryViewModel RepositoryViewModel { get; private set; }
        public IRepositoryModel Repository { get; private set; }
        public IReadOnlyList<IStageable> Files { get; private set; }
        public bool CanCreateCommit { get; private set; }
        public FilesContextMenu ContextMenu { get; set; }
        public bool HasChangesInWorkingDirectory { get; set; }
        public bool IsCommitting { get; set; }
        public bool IsLoadingChanges { get; set; }
        public string Message { get; private set; }
        public string MessageDescription { get; set; }
        public string MessageTitle { get; set; }
        public bool NoLocalChangesMessageVisible { get; private set; }
        public bool SelectAll { get; set; }
        public int SelectedFileCount { get; set; }
        public string SelectedFileCountText { get; private set; }
        public bool ShouldExpandAllFilesByDefault { get; set; }
        public bool AllowExpandAll { get; set; }

        /// <summary>
        /// Returns null rather than an observable, so a caller that subscribes to the result will
        /// throw.
        /// </summary>
        public IObservable<ICommitModel> CreateCommit()
        {
            return null;
        }

        public void LoadFinished(IEnumerable<IFile> files)
        {
        }

        public void OnOpened()
        {
        }

        public void OpenInExplorer()
        {
        }
    }
}
