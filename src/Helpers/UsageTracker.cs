/*
 * Counts how often features are used. The caller's method name, minus "Increment", names the
 * counter. Each count is read from the local-machine cache, raised by one and written back. Every
 * read-and-write passes through a private keyed queue under the feature name, so increments of one
 * feature run in turn while different features proceed independently.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Akavache;
using GitHub.Models;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    /// Keeps one count per feature in the machine's shared cache, and only while the user allows
    /// usage data to be collected. Nothing is sent anywhere.
    /// </summary>
    [Export(typeof(IUsageTracker))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UsageTracker : IUsageTracker
    {
        /// <summary>
        /// For example, IncrementCommitCount is stored under "UsageCount:CommitCount".
        /// </summary>
        const string keyPrefix = "UsageCount:";
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly ISharedCache sharedCache;
        readonly IUserSettingsModel userSettings;
        /// <summary>
        /// A queue of its own, not the shared export, so ordering holds only among this tracker's
        /// increments.
        /// </summary>
        readonly KeyedOperationQueue queue = new KeyedOperationQueue();

        [ImportingConstructor]
        public UsageTracker(ISharedCache sharedCache, IUserSettingsModel userSettings)
        {
            Ensure.ArgumentNotNull(sharedCache, "sharedCache");
            Ensure.ArgumentNotNull(userSettings, "userSettings");

            this.sharedCache = sharedCache;
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Each method passes its own name through CallerMemberName, so renaming a method changes
        /// its counter key and leaves earlier counts under the old one.
        /// </summary>
        public void IncrementLaunchCount() { Increment(); }
        public void IncrementBranchSwitchCount() { Increment(); }
        public void IncrementCommitCount() { Increment(); }
        public void IncrementPartialCommitCount() { Increment(); }
        public void IncrementDiscardChangesCount() { Increment(); }
        public void IncrementLfsDiffCount() { Increment(); }
        public void IncrementMergeCommitCount() { Increment(); }
        public void IncrementMergeConflictCount() { Increment(); }
        public void IncrementOpenInEditorCount() { Increment(); }
        public void IncrementOpenInExplorerCount() { Increment(); }
        public void IncrementOpenInShellCount() { Increment(); }
        public void IncrementShellLaunchCount() { Increment(); }
        public void IncrementSyncCount() { Increment(); }
        public void IncrementTutorialRunCount() { Increment(); }
        public void IncrementUpstreamPullRequestCount() { Increment(); }
        public void IncrementNumberOfOpenedURLs() { Increment(); }

        /// <summary>
        /// The method name must begin with "Increment", because its first nine characters are cut
        /// off; IncrementNumberOfOpenedURLs counts under NumberOfOpenedURLs.
        /// </summary>
        void Increment([CallerMemberName] string method = null)
        {
            // Checked on every call, so switching the setting off stops counting at once; counts
            // already stored remain.
            if (!userSettings.SendUsageData)
                return;

            // One counter's read and write run one after another, so no increment is lost.
            var feature = method.Substring("Increment".Length);
            // The caller does not wait for the write; a failure is only logged with the feature
            // name.
            queue.EnqueueObservableOperation(feature, () => Read(feature)
                    .SelectMany(count => sharedCache.LocalMachine.InsertObject(keyPrefix + feature, count + 1)))
                .Subscribe(_ => { }, ex => log.Warn(ex, CultureInfo.InvariantCulture, "Could not count '{0}'", feature));
        }

        IObservable<int> Read(string feature)
        {
            // A missing or unreadable count reads as 0, so the first increment stores 1.
            return sharedCache.LocalMachine.GetObjectAsync<int>(keyPrefix + feature)
                .Catch<int, Exception>(_ => Observable.Return(0));
        }
    }
}
