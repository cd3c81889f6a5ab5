using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

using GitHub.Views.Controls;

namespace GitHub.Views
{
    public class RepositoryView : UserControl,
        IViewFor<IRepositoryViewModel>, IComponentConnector
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(IRepositoryViewModel), typeof(RepositoryView), new PropertyMetadata());

        public IRepositoryViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IRepositoryViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel { get { return ViewModel; } set { ViewModel = value as IRepositoryViewModel; } }

        PublishToHostPopup publishPopup;

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public RepositoryView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) =>
            {
                ViewModel = e.NewValue as IRepositoryViewModel;
            };

            this.WhenActivated(d =>
            {
                d(ToolsButton.RegisterAccessKey("t"));
                d(branchSelection.RegisterAccessKey("b"));
                d(createBranchButton.RegisterAccessKey("n"));

                d(this.BindCommand(ViewModel, vm => vm.HidePopups, v => v.Shield, "MouseDown"));

                d(this.OneWayBind(ViewModel, vm => vm.NewCommit, v => v.changesView.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.History, v => v.historyView.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.PullRequest, v => v.pullRequestButton.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.CreateBranch, v => v.createBranchPopover.ViewModel));

                d(this.Bind(ViewModel, vm => vm.CreateBranch.IsPopupVisible, v => v.createBranchButton.IsChecked));

                d(this.WhenAnyObservable(v => v.ViewModel.PullRequest.NewPullRequest.Cancel).Select(_ =>
                {
                    return HidePullRequestView();
                })
                .Switch()
                .Subscribe());

                d(this.BindCommand(ViewModel, vm => vm.ShowSourceList, v => v.expandSourceList));
                d(this.WhenAny(v => v.ViewModel.IsSourceListCollapsed, v => v.Value).Select(x => x? "showSourceListButton": "hideSourceListButton")
                    .Select(x =>
                    {
                        return Resources[x] as Storyboard;
                    })
                    .Select(sb =>
                    {
                        return sb.AsObservable()
                            .ContinueAfter(AlignBranchPopovers);
                    })
                    .Switch()
                    .Subscribe());

                d(pullRequestButton.button.Events().Click
                .Select(_ => ProcessPullRequestIconClick())
                .Switch()
                .Subscribe());

                d(this.OneWayBind(ViewModel, vm => vm.IsCheckingOutBranch, v => v.branchSpinner.Visibility));

                d(this.Bind(ViewModel, vm => vm.BranchSelector.IsPopupVisible, v => v.branchSelection.IsChecked));

                d(this.OneWayBind(ViewModel, vm => vm.BranchSelector.IsPopupVisible, v => v.currentBranchPopup.IsOpen));

                d(this.OneWayBind(ViewModel, vm => vm.IsNotBusy, v => v.createBranchButton.IsEnabled));
                d(this.OneWayBind(ViewModel, vm => vm.IsNotBusy, v => v.branchSelection.IsEnabled));
                d(this.OneWayBind(ViewModel, vm => vm.IsNotBusy, v => v.pullRequestButton.IsEnabled));

                d(this.OneWayBind(ViewModel, vm => vm.BranchSelector, v => v.currentBranchSelection.ViewModel));

                d(this.OneWayBind(ViewModel, vm => vm.Head.DisplayName, v => v.selectedBranchName.Text));

                d(this.OneWayBind(ViewModel, vm => vm.ComparisonGraph, v => v.comparisonGraph.ViewModel));

                d(this.OneWayBind(ViewModel, vm => vm.CommitToolTip, v => v.commitToolTip.ViewModel));

                d(this.OneWayBind(ViewModel, vm => vm.VisibleView, v => v.changesView.Visibility, ToggleChangesVisible));
                d(this.OneWayBind(ViewModel, vm => vm.VisibleView, v => v.historyView.Visibility, ToggleHistoryVisible));

                d(this.OneWayBind(ViewModel, vm => vm.VisibleView, v => v.tabControl.SelectedIndex, SelectedIndexForVisibleView));
                d(this.WhenAny(v => v.tabControl.SelectedIndex, x => x.Value)
                    .Select(i => (i == tabControl.Items.IndexOf(changesTabItem) || ViewModel.ComparisonGraph.ComparisonGraph == null)
                        ? GraphSelection.UncommittedChanges()
                        : ViewModel.ComparisonGraph.ComparisonGraph.SelectionWithCurrentBranch())
                    .Where(newSelection =>
                    {
                        var selection = ViewModel.ComparisonGraph.Selection;
                        if (selection == null) return true;
                        return RepositoryViewTypeForGraphSelectionType(selection.Type) != RepositoryViewTypeForGraphSelectionType(newSelection.Type);
                    })
                    .Subscribe(ViewModel.ComparisonGraph.SelectInGraph));

                var tutorial = this.WhenAny(x => x.ViewModel.Tutorial, x => x.Value)
                    .Select(x => x != null
                        ? x.WhenAny(y => y.IsActive, y => y.Value ? x : null)
                        : Observable.Return((ITutorialViewModel)null))
                    .Switch();

                d(tutorial.BindTo(this, x => x.tutorialViewHost.ViewModel));
                d(tutorial
                    .Select(x => x != null)
                    .BindTo(this, x => x.tutorialViewHost.Visibility));

                d(this.OneWayBind(ViewModel, vm => vm.BaseBranchSelector, v => v.baseBranchSelection.ViewModel));
                d(this.Bind(ViewModel, vm => vm.BaseBranchSelector.IsPopupVisible, v => v.baseBranchPopup.IsOpen));

                d(this.OneWayBind(ViewModel, vm => vm.OpenInExternalProgram, v => v.openInEditorButton.ViewModel));

                d(this.OneWayBind(ViewModel, vm => vm.OpenInExternalProgram.IsPopupVisible, v => v.visualStudioSolutionsPopup.IsOpen));
                d(this.OneWayBind(ViewModel, vm => vm.OpenInExternalProgram, v => v.selectSolutionView.ViewModel));

                d(this.WhenAny(x => x.ViewModel.ComparisonGraph.BaseBranchRect, x => x.Value)
                    .Select(rect => new { target = (UIElement)comparisonGraph, rect })
                    .Merge(this.WhenAny(x => x.createPullRequest.baseBranchToggle.IsChecked, x => x.Value == true)
                        .Where(x => x)
                        .Select(_ => { var target = createPullRequest.baseBranchName; return new { target = (UIElement)target, rect = target.RenderTransform.TransformBounds(new Rect(target.RenderSize)) }; })
                    )
                    .Where(x => !x.rect.IsEmpty && x.target != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        var rect = Rect.Offset(x.rect, 0, -10);
                        baseBranchPopup.PlacementTarget = x.target;
                        baseBranchPopup.PlacementRectangle = rect;
                        baseBranchSelection.ArrowOffset = (rect.Width - rect.X - 10);
                        ViewModel.BaseBranchSelector.IsPopupVisible = true;
                    }));
                d(this.WhenAny(v => v.ViewModel.BaseBranchSelector.IsPopupVisible, x => x.Value)
                    .Where(x => !x)
                    .Select(_ => Rect.Empty)
                    .BindTo(this, v => v.ViewModel.ComparisonGraph.BaseBranchRect));

                d(this.WhenAny(x => x.ViewModel.NewCommit.ModifiedFilesCount, x => x.Value)
                    .Select(x => x != 0)
                    .Subscribe(x => GitHubTabControl.SetShowHeaderNotificationBubble(changesTabItem, x)));
                d(this.OneWayBind(ViewModel, vm => vm.NewCommit.ModifiedFilesCount, v => v.changesTabItem.ToolTip,
                    count => (count != 0) 
                        ? String.Format(CultureInfo.InvariantCulture, "View {0} uncommitted change{1}", (object)count, count > 1 ? "s": "")
                        : "No uncommitted changes"));

                d(this.WhenAny(x => x.ViewModel.PublishToHost.Location, x => x.Value)
                    .Subscribe(location =>
                        {
                            var popover = publishPopup;
                            if (popover == null || location == null)
                            {
                                return;
                            }

                            var topRight = comparisonGraph.TranslatePoint(location.Value.BottomRight, this);
                            var right = Math.Floor(comparisonGraph.ActualWidth - topRight.X);
                            var top = Math.Ceiling(topRight.Y);

                            popover.Margin = new Thickness(0, top, right, 0);
                        }));
                d(this.WhenAny(x => x.ViewModel.PublishToHost.CanPublishToRemote, x => x.Value)
                    .Subscribe(canPublish =>
                        {
                            if (canPublish == true)
                            {
                                EnsurePublishPopover();
                            }
                            else
                            {
                                RemovePublishPopover();
                            }
                        }));

                d(this.WhenAny(x => x.ViewModel.OpenInExternalProgram.IsPopupVisible, x => x.Value)
                    .Where(x => x == true)
                    .Select(_ => CalculateSolutionPopupArrowMargin())
                    .Catch<double, Exception>(ex => Observable.Return<double>(60d))
                    .BindTo(this, x => x.selectSolutionView.ArrowOffset));

                d(Observable.FromEventPattern<EventHandler, EventArgs>(
                        h => changesTabItem.UserExplicitlySelected += h,
                        h => changesTabItem.UserExplicitlySelected -= h)
                    .Select(_ => changesView.commitForm.TryMoveFocus(FocusNavigationDirection.First))
                    .Switch()
                    .Subscribe());
                d(Observable.FromEventPattern<EventHandler, EventArgs>(
                        h => historyTabItem.UserExplicitlySelected += h,
                        h => historyTabItem.UserExplicitlySelected -= h)
                    .Select(_ => historyView.TryMoveFocus(FocusNavigationDirection.First))
                    .Switch()
                    .Subscribe());
                d(this.Events().PreviewKeyDown
                    .Where(e => !e.Handled)
                    .Where(e => e.Key == Key.Tab && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    .Select(e =>
                        {
                            e.Handled = true;
                            var next = changesTabItem.IsSelected ? historyTabItem : changesTabItem;
                            tabControl.SelectedItem = next;
                            if (next == changesTabItem)
                                return changesView.commitForm.TryMoveFocus(FocusNavigationDirection.First);
                            return historyView.TryMoveFocus(FocusNavigationDirection.First);
                        })
                    .Switch()
                    .Subscribe());
            });
        }

        private double CalculateSolutionPopupArrowMargin()
        {
            var mainWindow = App.Current.MainWindow;
            if (mainWindow.WindowState == WindowState.Maximized)
            {
                return 120;
            }

            var buttonOffset = openInEditorButton.PointToScreen(new Point(0, 0));
            var editorButtonRect = new Rect(buttonOffset.X, buttonOffset.Y, openInEditorButton.ActualWidth, openInEditorButton.ActualHeight);
            var hwndSource = (HwndSource)PresentationSource.FromVisual(visualStudioSolutionsPopup.Child);
            var windowPlacement = WindowPlacement.GetPlacement(hwndSource.Handle);
            var left = editorButtonRect.Left - windowPlacement.normalPosition.left;

            if (left > 0)
            {
                var maxLeft = selectSolutionView.Width - 20;
                return Math.Max(60, Math.Min(left, maxLeft));
            }

            return 60;
        }

        void RemovePublishPopover()
        {
            if (publishPopup != null) {
                popoverGrid.Children.Remove(publishPopup);
                publishPopup = null;
            }
        }

        PublishToHostPopup EnsurePublishPopover()
        {
            if (publishPopup != null) {
                return publishPopup;
            }

            var popup = new PublishToHostPopup {
                Name = "pushToHostPopup",
                Width = 348,
                Height = Double.NaN,
                Margin = new Thickness(0, 103, 13, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
            popup.SetBinding(FrameworkElement.DataContextProperty, new Binding("PublishToHost"));
            popup.SetBinding(UIElement.VisibilityProperty, new Binding("IsPopupVisible") { Converter = new GitHub.UI.BooleanToVisibilityConverter(), FallbackValue = Visibility.Collapsed });

            popoverGrid.Children.Add(popup);
            return publishPopup = popup;
        }

        int SelectedIndexForVisibleView(RepositoryViewType visibleView)
        {
            switch (visibleView)
            {
                case RepositoryViewType.Changes:
                    return tabControl.Items.IndexOf(changesTabItem);
                case RepositoryViewType.History:
                default:
                    return tabControl.Items.IndexOf(historyTabItem);
            }
        }

        static RepositoryViewType RepositoryViewTypeForGraphSelectionType(GraphSelectionType type)
        {
            switch (type)
            {
                case GraphSelectionType.UncommittedChanges:
                    return RepositoryViewType.Changes;
                default:
                    return RepositoryViewType.History;
            }
        }

        Visibility ToggleChangesVisible(RepositoryViewType repositoryViewType)
        {
            return repositoryViewType == RepositoryViewType.Changes ? Visibility.Visible: Visibility.Collapsed;
        }

        Visibility ToggleHistoryVisible(RepositoryViewType repositoryViewType)
        {
            return repositoryViewType == RepositoryViewType.History ? Visibility.Visible : Visibility.Collapsed;
        }

        IObservable<Unit> AlignBranchPopovers()
        {
            return Observable.Defer(() =>
                {
                    const double offsetX = 7;
                    const double offsetY = 55;
                    var createBranchLoc = createBranchButton.TranslatePoint(new Point(0, 0), this);
                    createBranchPopover.Margin = new Thickness(createBranchLoc.X - offsetX, offsetY, 0, 0);
                    const double branchArrowOffsetX = 7;
                    var branchSelectionLoc = branchSelection.TranslatePoint(new Point(0, 0), this);
                    currentBranchSelection.ArrowOffset = branchSelectionLoc.X - branchArrowOffsetX;
                    return Observable.Return(Unit.Default);
                });
        }

        IObservable<Unit> ShowPullRequestView()
        {
            if (createPullRequest.ViewModel == null)
            {
                createPullRequest.ViewModel = ViewModel.PullRequest.NewPullRequest;
            }
            var sb = (Storyboard)Resources["showPullRequestView"];
            ViewModel.CreatePrVisible = true;
            return sb.AsObservable()
                .ContinueAfter(() =>
                {
                    var titleInput = createPullRequest.titleTextBox.InputElement;
                    return ((FrameworkElement)titleInput.Control).TryFocus()
                        .Where(x => x)
                        .Do(_ =>
                        {
                            titleInput.Select(titleInput.Text.Length, 0);
                        })
                        .AsCompletion();

                });
        }

        IObservable<Unit> HidePullRequestView()
        {
            var sb = (Storyboard)Resources["hidePullRequestView"];
            ViewModel.CreatePrVisible = false;
            return sb.AsObservable();
        }

        IObservable<Unit> ProcessPullRequestIconClick()
        {
            if (ViewModel.PullRequest.NewPullRequest.PullRequest == null) {
                if (createPullRequest.Visibility == Visibility.Visible) {
                    return HidePullRequestView();
                } else {
                    return ShowPullRequestView();
                }
            }

            return ViewModel.BrowseToPullRequest.ExecuteAsync();
        }
#pragma warning disable 169, 649
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid Title;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button expandSourceList;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal OcticonLinkToggleButton createBranchButton;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal OcticonLinkToggleButton branchSelection;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TrimmedTextBlock selectedBranchName;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ProgressBar branchSpinner;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal GitHubTabControl tabControl;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal GitHubTabItem changesTabItem;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal GitHubTabItem historyTabItem;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal PullRequestButton pullRequestButton;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal OpenInEditorButton openInEditorButton;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal OcticonLinkToggleButton ToolsButton;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComparisonGraph comparisonGraph;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ChangesView changesView;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal HistoryView historyView;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CreatePullRequestView createPullRequest;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid popoverGrid;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Rectangle Shield;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal PopupMenuView OptionsPopup;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal SimpleViewModelViewHost tutorialViewHost;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CommitToolTip commitToolTip;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CreateBranchPopup createBranchPopover;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Primitives.Popup currentBranchPopup;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal SelectBranchView currentBranchSelection;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Primitives.Popup baseBranchPopup;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal SelectBranchView baseBranchSelection;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Primitives.Popup visualStudioSolutionsPopup;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal SelectSolutionView selectSolutionView;

        private bool _contentLoaded;
#pragma warning restore 169, 649
        

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            var resourceLocater = new Uri("/GitHub;component/views/repositoryview.xaml", UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [DebuggerNonUserCode]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
                case 1:
                this.Title = ((System.Windows.Controls.Grid)(target));
                return;
                case 2:
                this.expandSourceList = ((System.Windows.Controls.Button)(target));

                return;
                case 3:
                this.createBranchButton = ((GitHub.UI.OcticonLinkToggleButton)(target));

                return;
                case 4:
                this.branchSelection = ((GitHub.UI.OcticonLinkToggleButton)(target));

                return;
                case 5:
                this.selectedBranchName = ((GitHub.UI.TrimmedTextBlock)(target));

                return;
                case 6:
                this.branchSpinner = ((System.Windows.Controls.ProgressBar)(target));

                return;
                case 7:
                this.tabControl = ((GitHub.UI.GitHubTabControl)(target));

                return;
                case 8:
                this.changesTabItem = ((GitHub.UI.GitHubTabItem)(target));

                return;
                case 9:
                this.historyTabItem = ((GitHub.UI.GitHubTabItem)(target));

                return;
                case 10:
                this.pullRequestButton = ((GitHub.Views.Controls.PullRequestButton)(target));

                return;
                case 11:
                this.openInEditorButton = ((GitHub.Views.Controls.OpenInEditorButton)(target));

                return;
                case 12:
                this.ToolsButton = ((GitHub.UI.OcticonLinkToggleButton)(target));
                return;
                case 13:
                this.comparisonGraph = ((GitHub.Views.Controls.ComparisonGraph)(target));
                return;
                case 14:
                this.changesView = ((GitHub.Views.Controls.ChangesView)(target));

                return;
                case 15:
                this.historyView = ((GitHub.Views.Controls.HistoryView)(target));

                return;
                case 16:
                this.createPullRequest = ((CreatePullRequestView)(target));

                return;
                case 17:
                this.popoverGrid = ((System.Windows.Controls.Grid)(target));

                return;
                case 18:
                this.Shield = ((System.Windows.Shapes.Rectangle)(target));

                return;
                case 19:
                this.OptionsPopup = ((GitHub.Views.Controls.PopupMenuView)(target));

                return;
                case 20:
                this.tutorialViewHost = ((GitHub.UI.SimpleViewModelViewHost)(target));

                return;
                case 21:
                this.commitToolTip = ((GitHub.Views.Controls.CommitToolTip)(target));

                return;
                case 22:
                this.createBranchPopover = ((GitHub.Views.Controls.CreateBranchPopup)(target));

                return;
                case 23:
                this.currentBranchPopup = ((System.Windows.Controls.Primitives.Popup)(target));

                return;
                case 24:
                this.currentBranchSelection = ((GitHub.Views.Controls.SelectBranchView)(target));

                return;
                case 25:
                this.baseBranchPopup = ((System.Windows.Controls.Primitives.Popup)(target));

                return;
                case 26:
                this.baseBranchSelection = ((GitHub.Views.Controls.SelectBranchView)(target));

                return;
                case 27:
                this.visualStudioSolutionsPopup = ((System.Windows.Controls.Primitives.Popup)(target));

                return;
                case 28:
                this.selectSolutionView = ((GitHub.Views.Controls.SelectSolutionView)(target));

                return;
            }
            this._contentLoaded = true;
        }
    }
}
