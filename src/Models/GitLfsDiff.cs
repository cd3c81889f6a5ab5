/*
 * Turns a Git LFS file, committed or uncommitted, into an observable diff model. The git client
 * loads the file's LFS content under a 10 MiB limit, and the content stream is wrapped in a
 * GitLfsBlob. If the blob is an image, it goes to ImageFileDiff for decoding; otherwise a plain
 * BlobFileDiff is produced. Any failure ends as an ErrorFileDiff instead of an error notification.
 */
using System;
using System.Reactive.Linq;
using GitHub.Helpers;
using System.IO;

namespace GitHub.Models
{
    public class GitLfsDiff : FileDiff, IGitLfsDiff
    {
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes, passed as the size limit when loading the LFS
        /// content.
        /// </summary>
        const int maxImageFileSize = 10 * 1024 * 1024;
        /// <summary>
        /// Each constructor sets only one of these two fields; the helpers below pick between them
        /// by IsCommitted.
        /// </summary>
        readonly CommittedFile committedFile;
        readonly UncommittedFile uncommittedFile;
        readonly IGitClient gitClient;

        public GitLfsDiff(CommittedFile committedFile, IGitClient gitClient)
            : base(committedFile)
        {
            Ensure.ArgumentNotNull(committedFile, "committedFile");
            Ensure.ArgumentNotNull(gitClient, "gitClient");

            this.committedFile = committedFile;
            this.gitClient = gitClient;
        }

        public GitLfsDiff(UncommittedFile uncommittedFile, IGitClient gitClient)
            : base(uncommittedFile)
        {
            Ensure.ArgumentNotNull(uncommittedFile, "uncommittedFile");
            Ensure.ArgumentNotNull(gitClient, "gitClient");

            this.uncommittedFile = uncommittedFile;
            this.gitClient = gitClient;
        }

        public IObservable<IFileDiff> LoadMediaFileDiff()
        {
            // Each stream is mapped to a blob and then to a single diff: an image diff when
            // IsImage is true, otherwise a blob diff.
            return gitClient.LoadContentForGitLfsFile(Repository, Commit, RelativePath, maxImageFileSize)
                .SelectMany(GetBlobFromStream)
                .SelectMany(blob => 
                {
                    if (blob.IsImage)
                    {
                        return GetImageDiff(blob);
                    }
                    else
                    {
                        return GetBlobDiff();
                    }
                })
                .Catch<IFileDiff, FileTooLargeException>(GetErrorDiff)
                .Catch<IFileDiff, Exception>(_ => GetErrorDiff(null));
        }

        IObservable<GitLfsBlob> GetBlobFromStream(Stream stream)
        {
            return Observable.Return(new GitLfsBlob(RelativePath, stream));
        }

        IObservable<IFileDiff> GetErrorDiff(Exception ex)
        {
            // The catch-all path passes null, giving an ErrorFileDiff with no message.
            string message = ex?.Message;

            return IsCommitted ? Observable.Return(new ErrorFileDiff(committedFile, message))
                : Observable.Return(new ErrorFileDiff(uncommittedFile, message));
        }

        IObservable<IFileDiff> GetBlobDiff()
        {
            return IsCommitted ? Observable.Return(new BlobFileDiff(committedFile))
                : Observable.Return(new BlobFileDiff(uncommittedFile));
        }

        IObservable<IFileDiff> GetImageDiff(GitLfsBlob blob)
        {
            return IsCommitted ? ImageFileDiff.TryLoadImageDiff(committedFile, blob.Stream)
                : ImageFileDiff.TryLoadImageDiff(uncommittedFile, blob.Stream);
        }
    }
}
