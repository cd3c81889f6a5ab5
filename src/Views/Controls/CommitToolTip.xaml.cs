/*
 * Shows a single commit in a popover and keeps the popover placed beside an anchor point inside
 * the enclosing RepositoryView. When the control is activated, it wraps the view model's commit in
 * a one-item commit list and hides itself while no view model is set. Each new anchor switches to
 * a fresh stream that watches layout updates of the comparison graph and turns the anchor into
 * RepositoryView coordinates. PlacePopover then applies the control's margin and alignment, and
 * moves the arrow so it keeps pointing at the target.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    public partial class CommitToolTip : IViewFor<CommitToolTipViewModel>
    {
        public CommitToolTip()
        {
            InitializeComponent();

            // A DataContext that is not a CommitToolTipViewModel sets ViewModel to null, and the
            // visibility binding below then hides the control.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as CommitToolTipViewModel;

            this.WhenActivated(d =>
            {
                // A null commit clears ItemsSource. Any other commit gets a new list that holds
                // only that commit.
                d(this.WhenAny(x => x.ViewModel.Commit, x => x.Value)
                    .Select(x =>
                    {
                        if (x == null)
                            return null;
                        var result = new CommitListViewModel();
                        result.ReplaceWith(new ICommitViewModel[] {x});
                        return result;
                    })
                    .BindTo(this, x => x.commitListItems.ItemsSource));

                // The value is true when ViewModel is null, and the inverse hint turns true into
                // hidden.
                d(this.WhenAny(x => x.ViewModel, x => x.Value == null)
                    .BindTo(this, x => x.Visibility, conversionHint: BooleanToVisibilityHint.Inverse));

                // Switch disposes the previous anchor's layout subscription, so only the latest
                // anchor moves the popover. The empty Subscribe is needed because the placement
                // runs as a side effect inside TrackPosition.
                d(this.WhenAny(x => x.ViewModel.Anchor, x => x.Value)
                    .Select(TrackTarget)
                    .Switch()
                    .Subscribe());
            });
        }

        /// <summary>
        /// Moves the anchor 5 units down and picks left or right alignment by which half of the
        /// RepositoryView the anchor is in. For example, with a width of 800 the midpoint is 400,
        /// so X 300 aligns Left and X 500 aligns Right.
        /// </summary>
        IObservable<Unit> TrackTarget(Point anchor)
        {
            RepositoryView repositoryView = FindRepositoryView();
            Point pointWithOffset = new Point(anchor.X, anchor.Y + 5);
            double repositoryMid = repositoryView.ActualWidth / 2;
            HorizontalAlignment horizontalAlignment = anchor.X < repositoryMid ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            return TrackPosition(repositoryView.comparisonGraph, repositoryView,
                                 size => pointWithOffset,
                                 horizontalAlignment,
                                 VerticalAlignment.Top);
        }

        /// <summary>
        /// StartWith places the popover at once, without waiting for a layout pass.
        /// DistinctUntilChanged skips layout updates that leave the translated point where it was.
        /// </summary>
        IObservable<Unit> TrackPosition(FrameworkElement element, FrameworkElement repositoryView, Func<Size, Point> point, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            return element.Events().LayoutUpdated.SelectUnit()
                .StartWith(Unit.Default)
                .Select(_ => element.TranslatePoint(point(element.RenderSize), repositoryView))
                .DistinctUntilChanged()
                .Do(p =>
                {
                    // With right alignment, X becomes the distance from the right edge, because
                    // PlacePopover then sets Margin.Right. For example, a width of 800 and X 500
                    // give 300.
                    if (horizontalAlignment == HorizontalAlignment.Right)
                        p.X = repositoryView.ActualWidth - p.X;
                    if (verticalAlignment == VerticalAlignment.Bottom)
                        p.Y = repositoryView.ActualHeight - p.Y;
                    PlacePopover(p, horizontalAlignment, verticalAlignment);
                })
                .SelectUnit();
        }

        /// <summary>
        /// Centres the popover on target.X. For example, with Width 300 and X 100, the left margin
        /// would be -50. Since that is below 5, the margin is clamped to 5 and the arrow is pinned
        /// to the left at 100 - 10 - arrow.Width/2, so it still points at the target.
        /// </summary>
        void PlacePopover(Point target, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            Thickness margin = new Thickness();
            if (horizontalAlignment == HorizontalAlignment.Left)
            {
                margin.Left = target.X - Width/2;

                if (margin.Left < 5)
                {
                    arrow.Margin = new Thickness(target.X - 10 - arrow.Width / 2, 0, 0, 0);
                    arrow.HorizontalAlignment = HorizontalAlignment.Left;
                    margin.Left = 5;
                }
                else
                {
                    arrow.Margin = new Thickness();
                    arrow.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }
            else
            {
                margin.Right = target.X - Width / 2;

                if (margin.Right < 5)
                {
                    arrow.Margin = new Thickness(0, 0, target.X - 10 - arrow.Width / 2, 0);
                    arrow.HorizontalAlignment = HorizontalAlignment.Right;
                    margin.Right = 5;
                }
                else
                {
                    arrow.Margin = new Thickness();
                    arrow.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            if (verticalAlignment == VerticalAlignment.Top)
                margin.Top = target.Y;
            else
                margin.Bottom = target.Y;
            
            // Top alignment keeps the arrow upright in row 0. Bottom alignment moves it to row 2
            // and mirrors it vertically.
            if (verticalAlignment == VerticalAlignment.Top)
            {
                Grid.SetRow(arrow, 0);
                arrow.RenderTransform = null;
            }
            else
            {
                Grid.SetRow(arrow, 2);
                arrow.RenderTransform = new ScaleTransform(1, -1);
            }

            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
            Margin = margin;
        }

        RepositoryView FindRepositoryView()
        {
            // Walks up the logical tree and returns null when no RepositoryView ancestor exists.
            for (DependencyObject parent = LogicalTreeHelper.GetParent(this); parent != null; parent = LogicalTreeHelper.GetParent(parent))
            {
                var repositoryView = parent as RepositoryView;
                if (repositoryView != null)
                    return repositoryView;
            }

            return null;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(CommitToolTipViewModel), typeof(CommitToolTip), new PropertyMetadata(null));

        public CommitToolTipViewModel ViewModel
        {
            get { return (CommitToolTipViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// ReactiveUI's untyped access goes through here, and values of any other type become null.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as CommitToolTipViewModel; }
        }
    }
}
