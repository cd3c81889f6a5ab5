/*
 * Adds a layered parallax load effect to the account info control whenever its DataContext
 * changes, except when the new context is an IPushToGitHubViewModel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GitHub.UI;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for GitHubAccountInfo.xaml
    /// </summary>
    public partial class GitHubAccountInfo
    {
        public GitHubAccountInfo()
        {
            InitializeComponent();
            // The effect is set up here rather than in the constructor, so it runs again on each
            // later DataContext change.
            DataContextChanged += OnDependencyPropertyChanged;
        }

        void OnDependencyPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext also passes this test, so the effect is applied.
            if (!(this.DataContext is ViewModels.IPushToGitHubViewModel))
            {
                var controlsLayer1 = new List<FrameworkElement> { KeepPrivate };
                var controlsLayer2 = new List<FrameworkElement> {
                    KeepPrivateDescriptiveText,
                    AccountLabel,
                    Accounts,
                    PlanInfo
                };
                // Null is passed as the first layer, so KeepPrivate is the first layer that gets
                // controls and the other four share the next layer.
                this.UseParallaxLoadEffect(null, controlsLayer1, controlsLayer2);
            }
        }
    }
}
