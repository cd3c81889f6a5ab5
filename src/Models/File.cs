/*
 * Represents one changed file of a repository commit for a reactive UI. The constructor derives
 * the display name, directories and full path from the relative path, and falls back to string
 * parsing or a placeholder name when the path APIs throw. RenderDiff asks a git client for the
 * diff as XAML, parses it through ParseXaml on the deferred scheduler, and stores the loaded
 * object in DiffContent. CreateBackup, ApplyBackup and DestroyBackup work as a cycle around the
 * working-tree file. The string CreateBackup yields is the argument the other two expect: either a
 * temp copy path, or a delete marker for a file that did not exist.
 */
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using LibGit2Sharp;
using System;
using System.Text;
using System.Globalization;
using System.IO;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.Generic;
using Caliburn.Micro;
using NLog;
using System.Windows.Markup;
using System.Windows;
using System.Reactive.Subjects;

namespace GitHub.Models
{

    public class File : ReactiveObject, IFile
    {
        public const string NewChangeType = "new";
        public const string RenamedChangeType = "renamed";
        public const string DeletedChangeType = "deleted";
        /// <summary>
        /// Prefix marking a backup of a file that did not exist; ApplyBackup and DestroyBackup
        /// check for it case-insensitively.
        /// </summary>
        const string DeleteToken = "____DELETE___: ";
        bool includeInCommit;
        readonly ObservableAsPropertyHelper<bool> showChangeType;
        string changeType;
        object diffContent;
        bool isDiffLoading;

        public File(IRepositoryModel repository, ICommitIdentity commit,
            string relativePath, string oldRelativePath = null)
        {
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(commit, "commit");
            Ensure.ArgumentNotNullOrEmptyString(relativePath, "relativePath");

            Repository = repository;
            Commit = commit;

            RelativePath = relativePath;
            RelativePathWindows = RelativePath.NormalizePath();
            OldRelativePath = oldRelativePath.NormalizePath();

            try
            {
                Name = Path.GetFileName(RelativePath);
                RelativeDirectory = Path.GetDirectoryName(RelativePath);

                FullPath = Path.Combine(Repository.LocalWorkingDirectory, RelativePathWindows);
                FullDirectory = Path.GetDirectoryName(FullPath);
            }
            catch (PathTooLongException)
            {
                RelativeDirectory = "";
                Name = "***PATH TOO LONG*** The tooltip contains the path of the affected file.";
            }
            catch (ArgumentException)
            {
                // Illegal characters make the Path APIs throw, so SplitPath parses the name and
                // parent directory out of the Windows-style path by plain string handling instead.
                SplitPath();
                // add the warning about illegal characters after the original file name
                Name += "***Illegal characters in path!***";
            }

            // New files start out selected for the next commit.
            IncludeInCommit = true;

            // Becomes true once ChangeType is non-empty, for example "renamed"; null or "" hides
            // the change type.
            showChangeType = this.WhenAny(x => x.ChangeType, x => !String.IsNullOrEmpty(x.Value))
                .ToProperty(this, x => x.ShowChangeType);
        }

        void SplitPath()
        {
            Name = RelativePathWindows.ParseFileName();
            RelativeDirectory = RelativePathWindows.ParseParentDirectory();
        }

        public string Name { get; set; }
        public string OldRelativePath { get; set; }
        public bool ShowChangeType { get { return showChangeType.Value; } }
        public string RelativePathWindows { get; set; }
        public string FullPath { get; set; }
        public string FullDirectory { get; set; }
        public ICommitIdentity Commit { get; private set; }

        public string ChangeType
        {
            get { return changeType; }
            set { this.RaiseAndSetIfChanged(ref changeType, value, "ChangeType"); }
        }

        public object DiffContent
        {
            get { return diffContent; }
            set { this.RaiseAndSetIfChanged(ref diffContent, value, "DiffContent"); }
        }

        public string RelativeDirectory { get; set; }

        public string DirectoryWithTrailingSlash
        {
            get
            {
                // For example, "src\Models" becomes "src\Models\" on Windows. A null or empty
                // directory yields "", so files at the root get no leading separator.
                return RelativeDirectory.IsNullOrEmpty() ?
                    string.Empty : RelativeDirectory.EnsureEndsWith(Path.DirectorySeparatorChar);
            }
        }

        public bool IncludeInCommit
        {
            get { return includeInCommit; }
            set { this.RaiseAndSetIfChanged(ref includeInCommit, value, "IncludeInCommit"); }
        }

        public bool IsDiffLoading
        {
            get { return isDiffLoading; }
            set { this.RaiseAndSetIfChanged(ref isDiffLoading, value, "IsDiffLoading"); }
        }

        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();

        public IRepositoryModel Repository { get; private set; }
        public string RelativePath { get; set; }
        public bool IsUntracked { get; set; }
        public bool IsSelected { get; set; } 

        public void RenderDiff()
        {
            RenderDiff(IoC.Get<IGitClient>());
        }

        public void RenderDiff(IGitClient gitClient)
        {
            log.Info(CultureInfo.InvariantCulture, "Rendering diff for file '{0}'", RelativePath);
            // Errors are only logged, so DiffContent keeps its previous value when loading or
            // parsing fails.
            gitClient.LoadDiffForFile(this)
                .ObserveOn(RxApp.DeferredScheduler)
                .SelectMany(xaml => ParseXaml(xaml))
                .Subscribe(diff =>
                {
                    DiffContent = diff;
                }, e =>
                {
                    log.ErrorException("Failed to get diff text for this file", e);
                });
        }

        public IObservable<object> ParseXaml(string xaml)
        {
            // An AsyncSubject releases its value only when it completes, and replays it to late
            // subscribers. Callers that subscribe after LoadCompleted has fired still receive the
            // diff.
            var subject = new AsyncSubject<Unit>();

            var reader = new XamlReader();
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(xaml));
            object diff = null;

            // XamlReader doesn't support being disposed async, so we wait for the
            // load operation to complete before disposing the stream.
            //
            // The C# code below is a hand-tweak from the VB here:
            // http://social.msdn.microsoft.com/Forums/en-US/7f4213aa-351d-41ea-8f42-9acf38eaa15c/how-to-dispose-aync-loaded-resourcesxaml?forum=wpf
            reader.LoadCompleted += (s, e) =>
            {
                subject.OnNext(Unit.Default);
                subject.OnCompleted();
                stream.Dispose();
            };
            // LoadAsync hands back the root object before loading finishes. The returned
            // observable emits that object only after LoadCompleted, so consumers see a fully
            // loaded tree.
            diff = reader.LoadAsync(stream);

            return subject.Select(_ => diff);
        }
        
        public IObservable<string> CreateBackup()
        {
            // Defer makes each retry run the whole copy again with a fresh temp file. Retry(3)
            // allows three attempts in total before the error reaches the subscriber.
            return Observable.Defer(() => Observable.Start(() =>
            {
                // GetTempFileName already returns a full path and creates an empty file there.
                // Combine keeps that absolute path, and the copy below must overwrite that
                // existing file.
                var tempPath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());

                // if the file doesn't exist, we need to put it in the list of files to delete
                // in the conflict directory
                var info = new FileInfo(FullPath);
                // A missing file cannot be copied, so the marker plus FullPath is returned
                // instead. Applying that backup then removes any file created at that path later.
                if (!info.Exists)
                    return DeleteToken + FullPath;

                info.CopyTo(tempPath, true);
                return tempPath;
            }, RxApp.TaskpoolScheduler))
                .Retry(3);
        }

        public void DestroyBackup(string backupPath)
        {
            // A delete marker has no temp file behind it, so there is nothing to remove.
            if (backupPath.StartsWith(DeleteToken, StringComparison.OrdinalIgnoreCase))
            return;

            Action file = () => System.IO.File.Delete(backupPath);
            file.Retry(3);
        }

        public IObservable<Unit> ApplyBackup(string backupPath)
        {
            return Observable.Defer(() => Observable.Start(() =>
            {
                if (backupPath.StartsWith(DeleteToken, StringComparison.OrdinalIgnoreCase))
                {
                    // The file did not exist when the backup was taken, so restoring means
                    // deleting it.
                    System.IO.File.Delete(FullPath);
                }
                else
                {
                    var backupFile = new FileInfo(backupPath);
                    // Overwrites the working copy with the backup's contents. The backup file
                    // itself stays until DestroyBackup is called.
                    backupFile.CopyTo(FullPath, true);
                }
            }, RxApp.TaskpoolScheduler))
                .Retry(3);
        }
    }
}
