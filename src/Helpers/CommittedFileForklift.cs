/*
 * Turns a commit's changed files into view models and counts files per commit. LiftIncludedFiles
 * flattens the git client's file batches into CommittedFileViewModel items, gathers them once the
 * source completes, and sorts them by relative path ignoring case. GetFileCount first checks a
 * process-wide cache keyed by full sha; on a miss it queries the repository and stores the answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.Concurrent;
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Helpers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommittedFileForklift))]
    public class CommittedFileForklift : ICommittedFileForklift
    {
        private const int maxFileCountCacheSize = 16384;
        static readonly IComparer<IFileViewModel> fileListComparer =
            OrderedComparer<IFileViewModel>.OrderBy(x => x.RelativePath, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Static, so every instance in the process shares the same counts; keys are full shas, so
        /// short and full forms never collide.
        /// </summary>
        static readonly ConcurrentDictionary<string, int> fileCountCache = new ConcurrentDictionary<string, int>();

        readonly IGitClient gitClient;
        readonly IDiffViewModelFactory diffViewModelFactory;

        [ImportingConstructor]
        public CommittedFileForklift(IGitClient gitClient, IDiffViewModelFactory diffViewModelFactory)
        {
            Ensure.ArgumentNotNull(gitClient, "gitClient");
            Ensure.ArgumentNotNull(diffViewModelFactory, "diffViewModelFactory");

            this.gitClient = gitClient;
            this.diffViewModelFactory = diffViewModelFactory;
        }

        public IObservable<IReadOnlyList<CommittedFileViewModel>> LiftIncludedFiles(ICommitModel commit, IRepositoryModel repository)
        {
            // ToList waits for the file source to complete and then emits a single sorted list,
            // which is empty if no files arrive.
            return gitClient.LoadFiles(commit, repository)
                .SelectMany(result => result.Select(file => new CommittedFileViewModel(repository, file, diffViewModelFactory)))
                .ToList()
                .Select(list => list.OrderBy(f => f, fileListComparer))
                .Select(list => list.ToList());
        }

        public IObservable<int> GetFileCount(ICommitModel commit, IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(commit, nameof(commit));

            // Defer moves the cache lookup to subscription time, so each subscriber checks the
            // cache afresh instead of using a state captured when the call was made.
            return Observable.Defer(() =>
            {
                var sha = commit.Sha.FullSha;
                var cache = fileCountCache;

                int count;
                if (cache.TryGetValue(sha, out count))
                {
                    return Observable.Return(count);
                }

                // The cache is wiped whole rather than trimmed: once it holds more than 16384
                // entries, for example 16385, the next miss clears it before querying, which keeps
                // its size bounded.
                if (cache.Count > maxFileCountCacheSize)
                {
                    cache.Clear();
                }

                // Only an emitted count is stored; TryAdd keeps the first value if two subscribers
                // miss and finish at the same time.
                return repository.CreateConcurrentConnection(conn => conn.GetFileCount(commit.Sha))
                    .Do(c => cache.TryAdd(sha, c));
            });
        }
    }
}
