/*
 * Lets code that expects a LibGit2Sharp Branch take an existing branch stripped of its tip and
 * tracking. Callers reading Tip or TrackedBranch must handle null.
 */
using LibGit2Sharp;

namespace GitHub.Helpers
{
    /// <summary>
    /// Wraps a branch but reports no tip, no tracking and zero ahead and behind counts; only names,
    /// the reference and head status come from the wrapped branch.
    /// </summary>
    public class OrphanedBranch : Branch
    {
        /// <summary>
        /// The wrapped branch. It is not null-checked, so a null source fails only when a forwarded
        /// property is read.
        /// </summary>
        private readonly Branch source;

        public OrphanedBranch(Branch source)
        {
            this.source = source;
        }

        public override bool IsCurrentRepositoryHead
        {
            get { return source.IsCurrentRepositoryHead; }
        }

        public override string CanonicalName
        {
            get { return source.CanonicalName; }
        }

        public override string FriendlyName
        {
            get { return source.FriendlyName; }
        }

        public override string RemoteName
        {
            get { return source.RemoteName; }
        }

        public override Reference Reference
        {
            get { return source.Reference; }
        }

        /// <summary>
        /// Returns a new NoTrackingDetails on every read, so AheadBy and BehindBy report 0 rather
        /// than null, even though IsTracking is false.
        /// </summary>
        public override BranchTrackingDetails TrackingDetails
        {
            get { return new NoTrackingDetails(); }
        }

        class NoTrackingDetails : BranchTrackingDetails
        {
            public override int? AheadBy
            {
                get { return 0; }
            }

            public override int? BehindBy
            {
                get { return 0; }
            }
        }

        /// <summary>
        /// Null even when the wrapped branch has commits.
        /// </summary>
        public override Commit Tip
        {
            get { return null; }
        }

        /// <summary>
        /// Always reports a local branch, while RemoteName still forwards the wrapped branch's
        /// value.
        /// </summary>
        public override bool IsRemote
        {
            get { return false; }
        }

        public override bool IsTracking
        {
            get { return false; }
        }

        public override Branch TrackedBranch
        {
            get { return null; }
        }
    }
}
