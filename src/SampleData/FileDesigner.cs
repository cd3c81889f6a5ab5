/*
 * Sample changed-file model that records its repository, its owning commit identity and its
 * relative directory. The derived path members Name, RelativePath, FullPath and
 * DirectoryWithTrailingSlash are never computed and stay null. The backup operations finish at
 * once without touching disk.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using GitHub.Models;
using ReactiveUI;
using GitHub.Extensions;
using GitHub.Helpers;

namespace GitHub.SampleData
{
    public class FileDesigner : ReactiveObject, IFile
    {
        public FileDesigner(IRepositoryModel repository, ICommitIdentity commit, string relativeDirectory)
        {
            // Only RelativeDirectory is taken from the argument; FullDirectory and the path
            // properties are left unset.
            RelativeDirectory = relativeDirectory;
            Repository = repository;
            Commit = commit;
        }

        public bool IsSelected { get; set; }

        public string Name { get; private set; }
        public bool IsUntracked { get; set; }
        public string RelativePath { get; private set; }
        public string OldRelativePath { get; set; }
        public string FullPath { get; private set; }
        public bool IncludeInCommit { get; set; }
        public string ChangeType { get; set; }
        public object DiffContent { get; private set; }
        public string RelativeDirectory { get; set; }
        public string FullDirectory { get; set; }
        public string DirectoryWithTrailingSlash { get; private set; }
        public bool IsDiffLoading { get; set; }
        public IRepositoryModel Repository { get; private set; }
        public ICommitIdentity Commit { get; private set; }

        public void RenderDiff(IGitClient gitClient)
        {
        }

        public IObservable<string> CreateBackup()
        {
            // Emits a single empty string and completes when subscribed to; nothing is copied.
            return Observable.Return("");
        }

        public void DestroyBackup(string backupPath)
        {
        }

        public IObservable<System.Reactive.Unit> ApplyBackup(string backupPath)
        {
            // Completes right after one Unit value, so callers chaining on the restore continue at
            // once.
            return Observable.Return(System.Reactive.Unit.Default);
        }
    }
}
