using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for SyncButton.xaml
    /// </summary>
    public partial class SyncButton : UserControl
    {
        public SyncButton()
        {
            // InitializeComponent must run before anything touches the named XAML elements,
            // because it is what assigns them.
            this.InitializeComponent();
        }

        /// <summary>
        /// These fields share the element names in the XAML. The suppression silences the
        /// unused-private-field analyzer, since nothing in this file reads them.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Grid Published = null;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Grid InSync = null;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Grid Unknown = null;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Grid NotInSync = null;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        ToggleButton SyncToggleButton = null;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        BeginStoryboard OnRefreshing_BeginStoryboard = null;
    }
}
