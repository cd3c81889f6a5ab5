/*
 * Contract for the sync button state: whether a remote and a published branch exist, the ahead and
 * behind counts, progress while synchronizing, and flags such as IsSynced and NeedsSync.
 * Synchronize rebases by default, and RefreshAheadByAndBehindByCounts does not fetch by default.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace GitHub.Models
{
    public interface ISyncButtonViewModel : IReactiveNotifyPropertyChanged
    {
        IObservable<Unit> SynchronizationComplete { get; }
        bool HasRemoteToSyncTo { get; }
        bool IsBranchPublished { get; }

        bool UnknownSyncState { get; }
        bool IsSynced { get; }
        bool NeedsSync { get; }
        string ToolTip { get; }

        bool IsSynchronizing { get; set; }
        int SynchronizingProgressValue { get; set; }

        int AheadBy { get; set; }
        int BehindBy { get; set; }

        void ResetAheadBehindCounts();

        IObservable<Unit> Synchronize(bool mergeInsteadOfRebase = false);
        IObservable<Unit> RefreshAheadByAndBehindByCounts(bool doFetch = false);
    }
}
