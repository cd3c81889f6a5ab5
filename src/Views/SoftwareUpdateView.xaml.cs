/*
 * Code-behind for the software update view; after loading its markup, it links the update scroll
 * viewer to a shadow element through ShowShadowOnScroll.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Diagnostics.CodeAnalysis;
using GitHub.UI;
using ReactiveUI;

namespace GitHub.Views
{
    public partial class SoftwareUpdateView : UserControl
    {
        public SoftwareUpdateView()
        {
            this.InitializeComponent();
            UpdateScrollViewer.ShowShadowOnScroll(UpdateShadow);
        }
    }
}
