/*
 * Runs one repository search for a folder and shows its progress. Scan records the folder, raises
 * IsScanning and empties FoundRepositories, then subscribes to the operating system's search, and
 * each batch of paths the search yields is appended on the main thread. When the search completes,
 * a copy of the list is broadcast and the screen closes. When it fails, the error is logged and
 * reported and the screen closes. IsScanning drops in either case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.IO;
using NLog;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Searches a folder for repositories (the options' Scan), adds every one found to the
    /// repository list and closes.
    /// </summary>
    [Export(typeof(IScanViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ScanViewModel : ReactiveModalScreen, IScanViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IOperatingSystem operatingSystem;
        readonly IMessageBus messageBus;

        string directory;
        bool isScanning;

        [ImportingConstructor]
        public ScanViewModel(IOperatingSystem operatingSystem, IMessageBus messageBus)
        {
            Ensure.ArgumentNotNull(operatingSystem, "operatingSystem");
            Ensure.ArgumentNotNull(messageBus, "messageBus");

            this.operatingSystem = operatingSystem;
            this.messageBus = messageBus;
            FoundRepositories = new ReactiveList<string>();
        }

        /// <summary>
        /// The folder being searched.
        /// </summary>
        public string Directory
        {
            get { return directory; }
            private set { this.RaiseAndSetIfChanged(ref directory, value); }
        }

        public bool IsScanning
        {
            get { return isScanning; }
            private set { this.RaiseAndSetIfChanged(ref isScanning, value); }
        }

        public ReactiveList<string> FoundRepositories { get; private set; }

        /// <summary>
        /// When the search ends, what it found goes to the repository list ("RepositoriesToAdd");
        /// a search that fails is reported and adds nothing.
        /// </summary>
        public void Scan(string storageDirectory)
        {
            Directory = storageDirectory;
            IsScanning = true;
            // Emptied before subscribing, so a second Scan on the same instance starts from
            // nothing instead of adding to earlier results.
            FoundRepositories.Clear();

            // Results are moved to the UI thread because FoundRepositories is bound to the view,
            // and one notification may carry several paths, hence AddRange.
            operatingSystem.FindLocalRepositories(storageDirectory)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Finally(() => IsScanning = false)
                .Subscribe(
                    found => FoundRepositories.AddRange(found),
                    ex =>
                    {
                        // The invariant culture keeps the log text the same whatever the user's
                        // locale.
                        log.Warn(String.Format(CultureInfo.InvariantCulture, "Failed to scan '{0}' for repositories", storageDirectory), ex);
                        ex.ShowUserErrorMessage(ErrorType.ScanFailed);
                        TryClose(false);
                    },
                    () =>
                    {
                        // ToArray hands receivers a fixed copy, so later changes to the bound list
                        // do not reach them.
                        messageBus.SendMessage<ICollection<string>>(FoundRepositories.ToArray(), "RepositoriesToAdd");
                        TryClose(false);
                    });
        }
    }
}
