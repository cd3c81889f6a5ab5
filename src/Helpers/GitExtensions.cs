/*
 * Turns NUL-separated git name-status text into Status records and then into uncommitted or
 * committed file models. Along the way it maps git's short change codes to the status words those
 * models receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.IO;
using GitHub.Models;
using GitHub.Primitives;

namespace GitHub.Helpers
{
    public static class GitExtensions
    {
        /// <summary>
        /// A code missing from this table gets an empty status, the same as "M".
        /// </summary>
        static readonly Dictionary<string, string> fileStatus = new Dictionary<string, string>
        {
            { "M", "" },
            { "A", "added" },
            { "D", "deleted" },
            { "R", "renamed" },
            { "RM", "renamed" },
            { "RD", "renamed" },
            { "DD", "conflict" },
            { "AU", "conflict" },
            { "UD", "conflict" },
            { "UA", "conflict" },
            { "DU", "conflict" },
            { "AA", "conflict" },
            { "UU", "conflict" },
            { "??", "new" }
        };

        /// <summary>
        /// Splits each chunk on '\0', drops empty entries and pairs consecutive fields as (change
        /// code, path); e.g. "M\0a.txt\0A\0b.txt\0" yields (M, a.txt) and (A, b.txt). Pairing
        /// happens within one chunk only, never across two.
        /// </summary>
        public static IObservable<Status> SplitNameStatusOnFieldTerminators(this IObservable<string> observable)
        {
            return observable.SelectMany(
                x =>
                    x.Split(new char[] { '\0' },
                        StringSplitOptions.RemoveEmptyEntries)
                        .ToObservable()
                        .Buffer(2)
                        .Select(l => new Status(l[0].Trim(), l[1], null)));
        }

        /// <summary>
        /// ToArray gathers the whole stream into one array, which is emitted once the source
        /// completes.
        /// </summary>
        public static IObservable<IEnumerable<UncommittedFile>> GetFileFromStatus(this IObservable<Status> statuses,
            IRepositoryModel repository)
        {
            return statuses.Select(
                x =>
                {
                    var changeType = x.ChangeType;
                    var status = fileStatus.ContainsKey(changeType) ? fileStatus[changeType] : "";
                    return new UncommittedFile(repository, x.FilePath, status, x.OldFilePath);
                }).ToArray();
        }

        /// <summary>
        /// Unlike GetFileFromStatus, this emits one file per status as it arrives, each tagged with
        /// the given commit.
        /// </summary>
        public static IObservable<CommittedFile> GetCommittedFileFromStatus(this IObservable<Status> statuses,
            IRepositoryModel repository, ICommitIdentity commit)
        {
            return statuses.Select(
                x =>
                {
                    var changeType = x.ChangeType;
                    var status = fileStatus.ContainsKey(changeType) ? fileStatus[changeType] : "";
                    return new CommittedFile(repository, commit, x.FilePath, status, x.OldFilePath);
                });
        }
    }
}
