/*
 * Builds a context menu with a single item that discards every changed file shown by the host,
 * with a way to undo it. DiscardAll first asks the git client whether the repository is mid-merge.
 * If it is, it aborts the merge. Otherwise it backs up each changed file, discards the changes,
 * removes the files from the host on the main thread, and raises an undo prompt. Answering retry
 * to the prompt restores the backups and re-adds the files; any other answer destroys the backups.
 * Errors are shown through StandardUserErrors and the sequence then completes normally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.Helpers;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using GitHub.UI;

namespace GitHub.Models
{
    public class FilesHeaderContextMenu : SelectionCollectionHelper<MenuItem>
    {
        public const string DiscardAllChanges = "Discard all changes";

        readonly IGitClient git;
        readonly IFilesContextMenuHost host;

        public FilesHeaderContextMenu(IFilesContextMenuHost host, IGitClient git)
        {
            Ensure.ArgumentNotNull(host, "host");
            Ensure.ArgumentNotNull(git, "git");

            this.host = host;
            this.git = git;
            Items.Add(MenuItem.Create(DiscardAllChanges, _ => DiscardAll()));
        }

        public IObservable<Unit> DiscardAll()
        {
            // BackupFiles emits one list after every backup has finished, so the discard runs
            // once, after all backups exist, and the backup list is passed through to the later
            // steps.
            var discardFiles = BackupFiles(host.ChangedFiles)
                .SelectMany(x =>
                    DiscardFiles(git, host.ChangedFiles)
                        .Select(_ => x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => host.ChangedFiles.ToArray().ForEach(host.RemoveFile))
                .Do(x =>
                {
                    UserError.Throw(new UndoUserError("Discarded all changes"))
                        .Select(r => 
                            new { Backups = x, Result = r })
                        .SelectMany(r =>
                        {
                            // Retry means the user chose undo: each backup is reapplied, then
                            // every file is added back to the host on the main thread.
                            if (r.Result == RecoveryOptionResult.RetryOperation)
                            {
                                return ApplyBackups(r.Backups).ObserveOn(RxApp.MainThreadScheduler).Do(_ => r.Backups.ForEach(y => host.AddFile(y.Item1)));
                            }
                            // For any other answer the backups are no longer needed, so each one
                            // is destroyed.
                            r.Backups.ForEach(y => y.Item1.DestroyBackup(y.Item2));
                            return Observable.Return(Unit.Default, RxApp.MainThreadScheduler);
                        })
                        .Catch<Unit, Exception>(ex =>
                        {
                            StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.RefreshFailed);
                            return Observable.Return(Unit.Default);
                        })
                        .Subscribe();
                })
                .AsCompletion();

            // The repository comes from the first changed file, so an empty list throws here,
            // before the Catch below is attached.
            var repository = host.ChangedFiles.First().Repository;
            // Defer delays opening the exclusive connection until a merge has actually been found.
            var abortMerge = Observable.Defer(() =>
                repository.CreateExclusiveConnection(conn => conn.AbortMerge()));

            // Either branch ends in the same Catch, which reports DiscardAllChangesFailed and
            // completes with a single Unit.
            return git.IsMerging(repository)
                .SelectMany(isMerging => isMerging ? abortMerge : discardFiles)
                .Catch<Unit, Exception>(ex =>
                {
                    StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.DiscardAllChangesFailed);
                    return Observable.Return(Unit.Default);
                });
        }

        /// <summary>
        /// Creates backups with at most four running at once and pairs each file with its backup
        /// string. PublishLast with RefCount shares that one result, so subscribers running at the
        /// same time see the same backups.
        /// </summary>
        static IObservable<IList<Tuple<IUncommittedFileViewModel, string>>> BackupFiles(IEnumerable<IUncommittedFileViewModel> files)
        {
            return files.ToObservable().Select(x => x.CreateBackup().Select(y => Tuple.Create(x, y)))
                .Merge(4).ToList().PublishLast().RefCount();
        }

        static IObservable<Unit> DiscardFiles(IGitClient git, IReadOnlyList<IUncommittedFileViewModel> files)
        {
            return git.DiscardChanges(files.First().Repository, files.Select(x => x.Model));
        }

        /// <summary>
        /// Reapplies backups with at most four running at once. PublishLast with RefCount shares
        /// the completion among subscribers.
        /// </summary>
        static IObservable<Unit> ApplyBackups(IEnumerable<Tuple<IUncommittedFileViewModel, string>> files)
        {
            return files.ToObservable().Select(x => x.Item1.ApplyBackup(x.Item2))
                .Merge(4).PublishLast().RefCount();
        }
    }
}
