using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;
using System.Reactive.Disposables;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;
using System.Windows.Threading;
using System.Reactive.Linq;

namespace GitHub.Views
{
    public partial class LogoutView : UserControl
    {
        public LogoutView()
        {
            InitializeComponent();

            // Each list is one group for the staggered load effect: the label first, then the
            // buttons, then the description.
            this.UseParallaxLoadEffect(
                new List<FrameworkElement> { ConfirmLabel },
                new List<FrameworkElement> { Logout, Cancel },
                new List<FrameworkElement> { Description });

            // Focus is deferred to Loaded because the button cannot take keyboard focus before the
            // control is in the visual tree. Pressing Enter straight away then triggers Logout
            // rather than some other default action.
            Loaded += (s, e) =>
            {
                //Focus the Logout button, so if someone hits enter before clicking anywhere, it won't cause a login attempt
                Logout.Focus();
            };
        }
    }
}
