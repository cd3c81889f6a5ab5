/*
 * Draws a bar chart in OnRender from the HistogramViewModel found in DataContext, and nothing when
 * DataContext is anything else. Participation and OwnerParticipation are paired by Zip, so the
 * shorter sequence sets how many columns are drawn. In each column the non-owner bar is drawn
 * first and the owner bar over it, both rising from the control's bottom edge.
 */
using System.Windows;
using System.Windows.Media;
using System.Linq;
using GitHub.ViewModels;
using GitHub.UI;

namespace GitHub.Views.Controls
{
    public partial class Histogram
    {
        public Histogram()
        {
            InitializeComponent();
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var viewModel = DataContext as HistogramViewModel;
            if (viewModel == null) return;

            // Example: 520 wide with 52 entries gives 10 per column; each bar is drawn 9 wide,
            // leaving a 1-unit gap.
            double barWidth = BarGraph.ActualWidth / viewModel.Participation.Count();

            var userCommits = viewModel.Participation.Zip(viewModel.OwnerParticipation, (nonOwner, owner) => {
                return new {NonOwner = nonOwner, Owner = owner};
            });

            double xAxis = 0;

            Rect backingRect = new Rect(0, 0, 0, 0);

            foreach(var group in userCommits) {
                if (group.NonOwner > 0) {
                    backingRect.X = xAxis;
                    // Values are used directly as heights without scaling, so a value of 25 yields
                    // a bar from ActualHeight - 25 down to the bottom.
                    backingRect.Y = ActualHeight - group.NonOwner;
                    backingRect.Width = System.Math.Max(0, barWidth - 1);
                    backingRect.Height = group.NonOwner;
                    drawingContext.DrawRectangle(NonOwnerBarBrush, nullPen, backingRect);
                }

                if (group.Owner > 0) {
                    backingRect.X = xAxis;
                    backingRect.Y = ActualHeight - group.Owner;
                    backingRect.Width = System.Math.Max(0, barWidth - 1);
                    backingRect.Height = group.Owner;
                    drawingContext.DrawRectangle(OwnerBarBrush, nullPen, backingRect);
                }

                xAxis += barWidth;
            }
        }
        static readonly Brush NonOwnerBarBrush = GitHubBrushes.HistogramNonOwnerBrush;
        static readonly Brush OwnerBarBrush = GitHubBrushes.HistogramOwnerBrush;
        /// <summary>
        /// Static fields initialize in textual order, so OwnerBarBrush is already set when this
        /// zero-thickness pen is built; moving this line above it would pass null.
        /// </summary>
        static readonly Pen nullPen = new Pen(OwnerBarBrush, 0);

        static Histogram()
        {
            // The shared static pen is frozen so every instance can reuse it without change
            // tracking.
            nullPen.Freeze();
        }
    }
}
