/*
 * Code-behind for a branch list that lets the user drag a branch out of BranchesListBox as a
 * "branchesMergeFormat" data object. During the drag, a bitmap snapshot of the item (BranchCursor)
 * follows the pointer over CursorCanvas. A left press records startPoint, and the drag begins only
 * once a later move with the button held exceeds the system drag distance. The plus toggle button
 * selects the item that owns it in BranchesListBox or CurrentBranchListBox, then, after rendering,
 * focuses that item's CreateBranchTextBox. Scrolling fades in the Shadow element.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GitHub.Extensions;
using GitHub.ViewModels;
using GitHub.UI;
using System.Windows.Controls;
using Point = System.Windows.Point;
using System;
using System.Windows.Media.Imaging;

namespace GitHub.Views
{
    public partial class BranchesView
    {
        /// <summary>
        /// Window-relative point of the last left press, written on mouse down and read on mouse
        /// move; both use GetPosition(null) so they share one coordinate space.
        /// </summary>
        Point startPoint;

        public BranchesView()
        {
            InitializeComponent();
        }

        void BranchesListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        void BranchesListBoxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            // Example: press at (10,10) and move to (13,20), which gives diff (-3,-10); the drag
            // starts if either axis's absolute value exceeds its system minimum.
            Vector diff = startPoint - mousePos;
            
            if (e.LeftButton == MouseButtonState.Pressed) {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance) {

                    // Get the dragged ListBoxItem
                    ListBox listBox = sender as ListBox;
                    // OriginalSource may be an element inside the item template, so the code walks
                    // up to the enclosing ListBoxItem.
                    ListBoxItem listBoxItem = UI.WpfHelper.FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);
                    if (listBoxItem == null) return; // not over a valid item

                    // Find the data behind the ListBoxItem
                    var branch = (Models.BranchModel)listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);

                    // The snapshot is shown before DoDragDrop because that call blocks until the
                    // drag is dropped or cancelled; the following Collapsed line hides it either
                    // way.
                    var img = ImageForItem(listBoxItem);
                    BranchCursor.Source = img;
                    BranchCursor.Visibility = Visibility.Visible;

                    // A drop target must query this same format string to receive the BranchModel.
                    var dragData = new DataObject("branchesMergeFormat", branch);
                    DragDrop.DoDragDrop(listBoxItem, dragData, DragDropEffects.Copy);
                    BranchCursor.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The sender is cast to CheckBox; BranchesListBox is tried first, then
        /// CurrentBranchListBox, and nothing happens if neither list contains the button.
        /// </summary>
        void PreviewPlusButtonLeftMouse(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.CheckBox)sender;
            var listBox = BranchesListBox;

            var container = (ListBoxItem)BranchesListBox.ContainerFromElement(button);
            if (container == null) {
                container = (ListBoxItem)CurrentBranchListBox.ContainerFromElement(button);
                listBox = CurrentBranchListBox;
            }

            if (container == null) return;

            // Manually select the container for this branch if it's not already selected
            if (listBox.SelectedItem != container.Content) {
                listBox.SelectedItem = container.Content;
                // The button is only forced to checked when this click changed the selection.
                button.IsChecked = true;
            }
        }

        void ClearFilterButtonClick(object sender, RoutedEventArgs e)
        {
            FilterTextBox.EnsureFocus();
        }

        /// <summary>
        /// Paints the item through a VisualBrush into a DrawingVisual at the origin and renders
        /// that into a bitmap sized by the item's descendant bounds, which keeps the image anchored
        /// at its top-left wherever the item sits; at 96 dpi the size is the bounds truncated, e.g.
        /// 200.7 by 30.4 gives 200 by 30 pixels.
        /// </summary>
        static RenderTargetBitmap ImageForItem(ListBoxItem visual)
        {
            var rect = VisualTreeHelper.GetDescendantBounds(visual);
            var dpi = 96.0;
            // this.Width/height should work but doesn't for some reason
            var rtb = new RenderTargetBitmap((int)(rect.Width * dpi / 96.0),
                                             (int)(rect.Height * dpi / 96.0),
                                             dpi,
                                             dpi,
                                             PixelFormats.Pbgra32);

            var dv = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen()) {
                var vb = new VisualBrush(visual);
                ctx.DrawRectangle(vb, null, new Rect(new System.Windows.Point(), rect.Size));
            }
            rtb.Render(dv);
            return rtb;
        }

        /// <summary>
        /// Keeps the snapshot under the pointer by placing its top-left at the drag position
        /// measured relative to CursorCanvas.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            var p = e.GetPosition(CursorCanvas);
            Canvas.SetLeft(BranchCursor, p.X);
            Canvas.SetTop(BranchCursor, p.Y);
        }

        protected override void OnDrop(DragEventArgs e)
        { 
            base.OnDrop(e);
            // Hides the snapshot on drop.
            BranchCursor.Visibility = Visibility.Collapsed;
        }

        void PlusButtonChecked(object sender, RoutedEventArgs e)
        {
            var button = (System.Windows.Controls.Primitives.ToggleButton)sender;

            if (button.IsChecked ?? false) {
                // Deferred to Render priority so the item's content has been laid out before the
                // template is searched for the text box.
                Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() => {
                    // Uses each list's Items.CurrentItem, falling back to CurrentBranchListBox
                    // when BranchesListBox has no container for its current item.
                    var container = (ListBoxItem)BranchesListBox.ItemContainerGenerator.ContainerFromItem(BranchesListBox.Items.CurrentItem) ??
                                    (ListBoxItem)CurrentBranchListBox.ItemContainerGenerator.ContainerFromItem(CurrentBranchListBox.Items.CurrentItem);
                    if (container == null) return;

                    var presenter = container.FindVisualChild<ContentPresenter>();
                    if (presenter == null) return;

                    // The presenter is passed as the templated parent so FindName looks up the
                    // named element inside this item's template instance.
                    var branchCreator = presenter.ContentTemplate.FindName("CreateBranchTextBox", presenter) as TextBox;
                    if (branchCreator == null) return;

                    branchCreator.EnsureFocus();
                }));
            }

            // we need to not handle this, since otherwise the default checkbox behavior is disabled
            e.Handled = false;
        }

        void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The shadow fades in over the first 10 units of scroll: offset 0 gives 0, 5 gives
            // 0.5, and 10 or more gives 1.
            Shadow.Opacity = e.VerticalOffset > 0 ? Math.Min(1, e.VerticalOffset / 10) : 0;
        }
    }
}
