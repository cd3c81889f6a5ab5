/*
 * Code-behind for the sync button control, whose constructor only loads the control's XAML-defined
 * content through InitializeComponent.
 */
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
            this.InitializeComponent();
        }
    }
}
