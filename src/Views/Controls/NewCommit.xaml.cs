/*
 * Keeps FilesListBox selection in step with mouse presses. A press on an expander selects the item
 * holding it. A press whose hit element lies within a Grid named "SelectAllHeader" or "Header"
 * clears the selection. Unexpected nulls are reported through an NLog class logger.
 */
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using System.Windows;
using System.Windows.Media;
using GitHub.Extensions;

namespace GitHub.Views.Controls
{
    public partial class NewCommit
    {
        public NewCommit()
        {
            InitializeComponent();
        }

        void ExpanderPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement returns null when the sender is not inside an item, in which
            // case the selection is left unchanged.
            var container = (ListBoxItem)FilesListBox.ContainerFromElement((DependencyObject)sender);
            if (container == null) return;
            FilesListBox.SelectedItem = container.Content;
        }

        void PreviewListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            log.AssertWarn(null != e, "ASSERT! The MouseButtonEventArgs is somehow null");
            if (e == null) return;
            // The walk goes from the hit visual up to the root and checks every Grid ancestor; a
            // null hit skips the loop entirely.
            for (DependencyObject dep = HitTest(e);
                 dep != null;
                 dep = VisualTreeHelper.GetParent(dep))
            {
                var grid = dep as Grid;
                if (null == grid) continue;
                if ((grid.Name == "SelectAllHeader") || (grid.Name == "Header")) FilesListBox.SelectedItem = null;
            }
        }

        DependencyObject HitTest(MouseEventArgs e)
        {
            HitTestResult result = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            log.AssertWarn(null != result,"Hit Test returned null object");
            // A null result means nothing hit-testable is under the pointer.
            return null == result ? null : result.VisualHit;
        }

        static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
