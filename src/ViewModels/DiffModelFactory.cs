/*
 * Turns a file's raw unified-diff lines, fetched through the git client, into one typed diff
 * model: LFS pointer, empty, image, other binary, or text. Each LoadDiff overload defers the fetch
 * until subscription and runs it on the task-pool scheduler. Any failure is turned into an
 * ErrorFileDiff carrying the exception message, so subscribers receive a model instead of an error
 * notification. The committed and uncommitted paths match step for step and differ only in the
 * file type they carry. With the shared creation policy, one instance serves every importer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models;
using LibGit2Sharp;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [Export(typeof(IDiffModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "MEF")]
    public class DiffModelFactory : IDiffModelFactory
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IGitClient gitClient;

        [ImportingConstructor]
        public DiffModelFactory(IGitClient gitClient)
        {
            Ensure.ArgumentNotNull(gitClient, nameof(gitClient));
            this.gitClient = gitClient;
        }

        public IObservable<IFileDiff> LoadDiff(CommittedFile committedFile)
        {
            // Defer makes each subscription call the git client again, rather than doing so once
            // when LoadDiff is called. SubscribeOn moves that work off the subscribing thread.
            return Observable.Defer(() =>
                gitClient
                    .LoadDiffLinesForFile(committedFile)
                    .SelectMany(rawLines => RawLinesToModel(committedFile, rawLines))
                    .Catch<IFileDiff, Exception>(ex =>
                    {
                        // The failure is logged before it is replaced by an error model, since the
                        // replacement keeps only the message.
                        HandleDiffLoadingError(ex);
                        return Observable.Return(new ErrorFileDiff(committedFile, ex.Message));
                    }))
                .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        public IObservable<IFileDiff> LoadDiff(UncommittedFile uncommittedFile)
        {
            return Observable.Defer(() =>
                gitClient
                    .LoadDiffLinesForFile(uncommittedFile)
                    .SelectMany(rawLines => RawLinesToModel(uncommittedFile, rawLines))
                    .Catch<IFileDiff, Exception>(ex =>
                    {
                        HandleDiffLoadingError(ex);
                        return Observable.Return(new ErrorFileDiff(uncommittedFile, ex.Message));
                    }))
                .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        private static void HandleDiffLoadingError(Exception ex)
        {
            // LibGit2Sharp failures are logged at Info level and every other exception at Error
            // level.
            if (ex is LibGit2SharpException)
            {
                log.Info("Failed generating diff", ex);
            }
            else
            {
                log.Error("Failed generating diff", ex);
            }
        }

        private IObservable<IFileDiff> RawLinesToModel(UncommittedFile uncommittedFile, IEnumerable<string> rawLines)
        {
            // The order of checks decides the kind. An LFS pointer is tested first, so it never
            // becomes a text diff. Next, a non-binary diff with no lines is empty. A binary diff
            // is then split into image or blob, and anything left is text. For example, a binary
            // diff that IsImage accepts goes to TryLoadImageDiff, and any other binary diff
            // becomes a BlobFileDiff.
            var parsedDiff = DiffParser.ParseUnifiedDiffSection(rawLines.ToList(), uncommittedFile.RelativeFilePath);
            if (parsedDiff.IsGitLfsPointerFile)
            {
                return Observable.Return(new GitLfsDiff(uncommittedFile, gitClient));
            }
            else if (!parsedDiff.IsBinary && parsedDiff.IsTextualDiff.Lines.IsEmpty())
            {
                return Observable.Return(new EmptyFileDiff(uncommittedFile));
            }
            else if (parsedDiff.IsBinary)
            {
                return parsedDiff.IsImage()
                    ? ImageFileDiff.TryLoadImageDiff(uncommittedFile)
                    : Observable.Return(new BlobFileDiff(uncommittedFile));
            }
            return Observable.Return(new TextFileDiff(uncommittedFile, parsedDiff.IsTextualDiff.Lines));
        }

        private IObservable<IFileDiff> RawLinesToModel(CommittedFile committedFile, IEnumerable<string> rawLines)
        {
            // Mirrors the uncommitted overload check for check, so a change to the classification
            // belongs in both.
            var parsedDiff = DiffParser.ParseUnifiedDiffSection(rawLines.ToList(), committedFile.RelativeFilePath);
            if (parsedDiff.IsGitLfsPointerFile)
            {
                return Observable.Return(new GitLfsDiff(committedFile, gitClient));
            }
            else if (!parsedDiff.IsBinary && parsedDiff.IsTextualDiff.Lines.IsEmpty())
            {
                return Observable.Return(new EmptyFileDiff(committedFile));
            }
            else if (parsedDiff.IsBinary)
            {
                return parsedDiff.IsImage()
                    ? ImageFileDiff.TryLoadImageDiff(committedFile)
                    : Observable.Return(new BlobFileDiff(committedFile));
            }
            return Observable.Return(new TextFileDiff(committedFile, parsedDiff.IsTextualDiff.Lines));
        }
    }
}
