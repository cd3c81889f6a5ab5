/*
 * Code-behind for the license view. It sets up a three-layer parallax load effect at construction
 * and updates a shadow's opacity as the license text scrolls.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GitHub.UI;

namespace GitHub.Views
{
    public partial class LicenseView
    {
        public LicenseView()
        {
            InitializeComponent();
            var controlsLayer1 = new List<FrameworkElement> { AboutLabel };
            var controlsLayer2 = new List<FrameworkElement> { Cancel };
            var controlsLayer3 = new List<FrameworkElement> { CreditsMessage, Credits };
            this.UseParallaxLoadEffect(controlsLayer1, controlsLayer2, controlsLayer3);
        }

        void LicenseTextBoxScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Every scroll change recalculates the shadow's opacity from the event's scroll
            // values.
            ScrollViewerShadowHelper.SetShadowOpacity(Shadow, e);
        }
    }
}
