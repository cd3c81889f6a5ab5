/*
 * Code-behind for the Enterprise connect view. It runs a three-layer parallax load effect once at
 * construction and moves focus to the URL field when the connect button is clicked.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using GitHub.UI;

namespace GitHub.Views
{
    /// <summary>
    /// Interaction logic for EnterpriseConnectView.xaml
    /// </summary>
    public partial class EnterpriseConnectView
    {
        public EnterpriseConnectView()
        {
            InitializeComponent();
            UseParallaxLoadEffect();
        }

        void UseParallaxLoadEffect()
        {
            var controlsLayer1 = new List<FrameworkElement> { EnterpriseLabel };
            var controlsLayer2 = new List<FrameworkElement> { LearnMoreButton };
            var controlsLayer3 = new List<FrameworkElement> { Description };
            // The layers go label first, then the learn-more button, then the description. The
            // true flag is passed as it stands.
            this.UseParallaxLoadEffect(controlsLayer1, controlsLayer2, controlsLayer3, true);
        }

        void ConnectButtonClick(object sender, RoutedEventArgs e)
        {
            // Sets logical focus inside the stack panel first, then EnsureFocus asks for keyboard
            // focus on the URL box.
            FocusManager.SetFocusedElement(EnterpriseConnectStackPanel, EnterpriseUrl);
            Extensions.FocusHelper.EnsureFocus(EnterpriseUrl);
        }
    }
}
