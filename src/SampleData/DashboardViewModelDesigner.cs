/*
 * Design-time sample of the dashboard view model. The constructor sets only the source column
 * width and a drop-repository sample, so every other reference property stays null and every flag
 * stays false. Most setters are private and never called, so those values never change after
 * construction. The two clone methods hand back null instead of an observable.
 */
#pragma warning disable 67

using System.Windows;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.ViewModels;
using GitHub.Extensions;
using GitHub.Views;
using ReactiveUI;
using Caliburn.Micro;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;

namespace GitHub.SampleData
{
    [ExcludeFromCodeCoverage]
    public class DashboardViewModelDesigner : ReactiveConductor<IScreen>, ViewModels.IDashboardViewModel
    {
        public DashboardViewModelDesigner()
        {
            // Only non-default layout value; the other sizing is left to the view.
            SourceColumnWidth = 210.0;

            // The drop area always shows the fixed folder-drop state of
            // DropRepositoryViewModelDesigner.
            DropRepositoryViewModel = new DropRepositoryViewModelDesigner();
        }

        public IRepositoryViewModel CurrentRepositoryViewModel { get; private set; }

        public IRepositoryNotFoundViewModel RepositoryNotFoundViewModel { get; private set; }

        public RepositoryView CurrentRepositoryView { get; private set; }

        public ISourceListViewModel SourceListViewModel { get; private set; }

        public IAddOrCreatePopupViewModel AddOrCreatePopupViewModel { get; private set; }

        public OptionsMenu OptionsMenuViewModel { get; private set; }

        /// <summary>
        /// Returns null, not an empty observable, so a subscriber would fail on the null reference.
        /// </summary>
        public IObservable<IRepositoryModel> CloneAgain(IRepositoryModel repository)
        {
            return null;
        }

        public double SourceColumnWidth { get; set; }
        public bool IsPopupVisible { get; private set; }
        public bool ShowOptionsButton { get; private set; }
        public bool ShowRepositoryView { get; private set; }
        public bool ShowNoRepositorySelectedView { get; private set; }

        /// <summary>
        /// Backing fields such as this one are read and written directly, and change notification
        /// is never raised through ReactiveObject.
        /// </summary>
        bool showNoRepositoryAvailableView;
        public bool ShowNoRepositoryAvailableView
        {
            get { return showNoRepositoryAvailableView; }
            private set { showNoRepositoryAvailableView = value; }
        }
        /// <summary>
        /// Never assigned, so binding to this command gets null.
        /// </summary>
        public ReactiveCommand<object> HidePopups { get; private set; }
        public bool IsLoadingRepositories { get; private set; }

        bool isAnimationRunning;
        public bool IsAnimationRunning
        {
            get { return isAnimationRunning; }
            private set { isAnimationRunning = value; }
        }

        bool isSourceListCollapsed;
        public bool IsSourceListCollapsed
        {
            get { return isSourceListCollapsed; }
            // The only backing-field property with a public setter, so a view can toggle collapse;
            // bindings are not told of the change.
            set { isSourceListCollapsed = value; }
        }

        public IDropRepositoryViewModel DropRepositoryViewModel { get; private set; }

        /// <summary>
        /// Like CloneAgain, returns null regardless of the URL passed in.
        /// </summary>
        public IObservable<IRepositoryModel> SelectPathAndCloneRepo(UriString repoCloneUrl)
        {
            return null;
        }

        public ICloneProgressViewModel CurrentRepositoryCloneProgressViewModel { get; set; }
        public bool ShowCloneProgressView { get; set; }
        public bool ShowRepositoryNotFoundView { get; set; }

        /// <summary>
        /// The method is empty and has no finalizer to suppress, hence the CA1816 suppression.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        public void Dispose()
        {
        }
    }
}
