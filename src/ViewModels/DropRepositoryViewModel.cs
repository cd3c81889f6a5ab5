/*
 * Decides whether a drag-and-drop payload can be accepted, and acts on it when it is dropped. A
 * string payload that parses as an HTTP(S) or SSH-prefixed repository address is cloned through
 * the dashboard; otherwise the dropped directories are added to the source list. CanDrop combines
 * two deferred checks, one for an address and one for directories, and while they run they set
 * IsDroppingUrl, IsDroppingRepository, IsDroppingFolder and RepositoryToCloneName for the view.
 * Setting IsAnticipatingDrop clears the three flags, and OnDrop sets it back to false when its
 * action ends.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using GitHub.IO;
using NLog;
using ReactiveUI.Xaml;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.Services;
using GitHub.Extensions;

namespace GitHub.ViewModels
{
    [Export(typeof(IDropRepositoryViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class DropRepositoryViewModel : ReactiveObject, IDropRepositoryViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly ObservableAsPropertyHelper<bool> isShowingDragInReposHelp;
        readonly Func<string, bool> directoryContainsGitFolder;
        /// <summary>
        /// Resolved only when OnDrop first reads Value.
        /// </summary>
        readonly Lazy<IDashboardViewModel> lazyDashboardViewModel;
        readonly IOperatingSystem operatingSystem;
        readonly ISourceList sourceList;

        bool isAnticipatingDrop;
        bool isDroppingFolder;
        bool isDroppingRepository;
        bool isDroppingUrl;
        string repositoryToCloneName;

        [ImportingConstructor]
        public DropRepositoryViewModel(
            Lazy<IDashboardViewModel> dashboardViewModel,
            ISourceList repositoriesList,
            IOperatingSystem os)
        {
            lazyDashboardViewModel = dashboardViewModel;
            operatingSystem = os;
            sourceList = repositoriesList;
            // A directory counts as a repository when it has a ".git" subdirectory, checked
            // through the operating-system abstraction.
            directoryContainsGitFolder = directory => operatingSystem.DirectoryExists(System.IO.Path.Combine(directory, ".git"));

            // StartWith pushes the current value first, so the help property has a value before
            // any change is observed.
            var isAnticipatingDrop = this.WhenAny(x => x.IsAnticipatingDrop, x => x.Value)
                .StartWith(IsAnticipatingDrop);

            isShowingDragInReposHelp = isAnticipatingDrop.ToProperty(this, x => x.IsShowingDragInReposHelp, false);
        }

        public bool IsShowingDragInReposHelp { get { return isShowingDragInReposHelp.Value; } }

        /// <summary>
        /// Every assignment, even of the same value, clears all three drop-kind flags before the
        /// change is raised, so each drag starts with no drop kind shown.
        /// </summary>
        public bool IsAnticipatingDrop
        {
            get { return isAnticipatingDrop; }
            set
            {
                IsDroppingUrl = false;
                IsDroppingRepository = false;
                IsDroppingFolder = false;
                this.RaiseAndSetIfChanged(ref isAnticipatingDrop, value);
            }
        }

        public bool IsDroppingFolder
        {
            get { return isDroppingFolder; }
            private set { this.RaiseAndSetIfChanged(ref isDroppingFolder, value); }
        }

        public bool IsDroppingRepository
        {
            get { return isDroppingRepository; }
            private set { this.RaiseAndSetIfChanged(ref isDroppingRepository, value); }
        }

        public bool IsDroppingUrl
        {
            get { return isDroppingUrl; }
            private set { this.RaiseAndSetIfChanged(ref isDroppingUrl, value); }
        }

        public string RepositoryToCloneName
        {
            get { return repositoryToCloneName; }
            private set { this.RaiseAndSetIfChanged(ref repositoryToCloneName, value); }
        }

        public IObservable<bool> CanDrop(DragEventArgs e)
        {
            return CanDrop(e.Data);
        }

        public void OnDrop(DragEventArgs dragEventArgs)
        {
            // Besides returning the address, this call sets RepositoryToCloneName and
            // IsDroppingUrl.
            var uri = GetDroppedGitUri(dragEventArgs.Data);

            var dashboard = lazyDashboardViewModel.Value;
            // An address wins over directories; the clone result is mapped to Unit so both
            // branches have the same observable type.
            var action = uri == null ?
                sourceList.AddRepositories(GetDroppedDirectories(dragEventArgs.Data)) :
                dashboard.SelectPathAndCloneRepo(uri).Select(_ => Unit.Default);

            // Finally resets IsAnticipatingDrop whether the action completes or fails, which also
            // clears the drop flags; Subscribe is what starts the action.
            action.Finally(() => IsAnticipatingDrop = false).Subscribe();
        }

        public IObservable<bool> CanDrop(IDataObject data)
        {
            // The directory list is built once, so CanDropDirectories can count it and scan it
            // without enumerating the data again.
            var directories = GetDroppedDirectories(data).ToList();
            var canDropDirectoriesObservable = CanDropDirectories(directories);
            // Each side emits a single value, so CombineLatest yields one result: a URL with no
            // directories gives true || false = true.
            return CanDropUrl(data).CombineLatest(canDropDirectoriesObservable, (canDropUrl, canDropDirectories) => canDropUrl || canDropDirectories);
        }

        IObservable<bool> CanDropUrl(IDataObject data)
        {
            // Defer makes the address parse, and its flag side effects, run on each subscription
            // rather than when CanDrop is called.
            return Observable.Defer(() => Observable.Return(GetDroppedGitUri(data) != null));
        }

        IObservable<bool> CanDropDirectories(ICollection<string> directories)
        {
            return Observable.Defer(() =>
            {
                // No directories: nothing to drop as a folder or repository.
                if (directories.IsEmpty())
                {
                    IsDroppingFolder = false;
                    IsDroppingRepository = false;
                    return Observable.Return(false);
                }

                // A single directory with ".git" makes the whole drop a repository drop; for
                // example, two folders where one has ".git" give true with IsDroppingRepository
                // set.
                if (directories.Any(directoryContainsGitFolder))
                {
                    IsDroppingFolder = false;
                    IsDroppingRepository = true;
                    return Observable.Return(true);
                }

                // Only a lone non-repository directory can be dropped as a plain folder.
                if (directories.Count == 1)
                {
                    var directory = directories.Single();
                    IDirectory droppedDirectory;
                    try
                    {
                        droppedDirectory = operatingSystem.GetDirectory(directory);
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        log.Warn("Failed to get dropped directory", ex);
                        IsDroppingFolder = false;
                        IsDroppingRepository = false;
                        return StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.CannotDropFolder).ContinueAfter(
                            () => Observable.Return(false));
                    }
                    // A directory is a volume root when its full name equals its root's full name,
                    // as for a drive's top-level directory.
                    Func<IDirectory, bool> isVolumeRootFolder = dir => string.Equals(dir.FullName, dir.Root.FullName);

                    if (!isVolumeRootFolder(droppedDirectory) && !directoryContainsGitFolder(directory))
                    {
                        IsDroppingFolder = true;
                        IsDroppingRepository = false;
                        return Observable.Return(true);
                    }
                }

                // Reached for several directories with no ".git", or for a single volume root.
                IsDroppingRepository = false;
                IsDroppingFolder = false;
                return Observable.Return(false);
            });
        }

        UriString GetDroppedGitUri(IDataObject data)
        {
            // Only the string format is read; any other payload leaves obj null and the drop is
            // rejected as an address.
            var obj = data.GetData(DataFormats.StringFormat) as string;
            UriString uri = obj;

            // Accepted when a repository name was parsed and the text is either a valid HTTP(S)
            // URI or begins, ignoring case, with the SSH-style prefix literal.
            if (obj != null && uri.RepositoryName != null &&
                ((uri.IsValidUri && uri.IsHypertextTransferProtocol) ||
                obj.StartsWith("git@jalroren.com:", StringComparison.OrdinalIgnoreCase)))
            {
                RepositoryToCloneName = uri.RepositoryName;
                IsDroppingUrl = true;
                return uri;
            }

            // Rejection clears the name and flag, so a stale value from an earlier payload never
            // remains.
            RepositoryToCloneName = null;
            IsDroppingUrl = false;
            return null;
        }
    }
}
