/*
 * Code-behind for the welcome wizard, which moves through the visual states Start, Connect,
 * Configure and Repositories. The DataContext is copied into the ViewModel dependency property. On
 * activation the view binds the skip button to SkipSetupCommand and switches between Connect and
 * Configure as the login mode changes. It also routes Escape keys from the message bus to the same
 * command. The embedded login control's cancel buttons are relabelled so they act as the wizard's
 * skip.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using GitHub.Extensions;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using ReactiveUI.Xaml;

namespace GitHub.Views
{
    /// <summary>
    /// Interaction logic for WelcomeWizardView.xaml
    /// </summary>
    public partial class WelcomeWizardView : IViewFor<IWelcomeWizardViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IWelcomeWizardViewModel), typeof(WelcomeWizardView), new PropertyMetadata(null));

        public WelcomeWizardView()
        {
            InitializeComponent();

            // Start is set without a transition; the Loaded handler then moves to Connect with
            // one.
            VisualStateManager.GoToState(this, "Start", false);

            // A null DataContext clears ViewModel; a non-null context of any other type makes the
            // cast throw.
            DataContextChanged += (s, e) => ViewModel = (IWelcomeWizardViewModel)e.NewValue;
            this.WhenActivated(d =>
            {
                d(this.BindCommand(ViewModel, x => x.SkipSetupCommand, x => x.skipButton));
                // A LoginMode of DotComOrEnterprise means the user has not signed in yet and
                // selects Connect; any other mode selects Configure.
                d(this.WhenAny(x => x.ViewModel.LoginControlViewModel.LoginMode, x => x.Value)
                    .Select(x => x == LoginMode.DotComOrEnterprise)
                    .Subscribe(hasNotLoggedIn =>
                    {
                        VisualStateManager.GoToState(this, hasNotLoggedIn ? "Connect" : "Configure", true);

                        if (hasNotLoggedIn)
                        {
                            // Moves keyboard focus into the login control so the user can type
                            // credentials right away.
                            LoginControl.TryMoveFocus(FocusNavigationDirection.Next);
                        }
                    }));

                // Only an Escape key that is not yet handled, arriving while the view model is
                // active, triggers skip.
                d(MessageBus.Current.Listen<KeyEventArgs>()
                    .Where(x => ViewModel.IsActive && x.Key == Key.Escape && !x.Handled)
                    .Subscribe(key =>
                    {
                        // Marking the key handled makes later subscribers on the bus ignore the
                        // same key press.
                        key.Handled = true;
                        ViewModel.SkipSetupCommand.TryExecute(null);
                    }));
            });

            // Because this is a 3-step process, we're going to use the existing Login control
            // but with different text, specifically for the Skip Setup command.
            // We're going to set the existing Login Control's Cancel button Content
            // to a string that we want to be here specifically for this Wizard.
            LoginControl.cancelDotComButton.Content = "Skip setup";
            LoginControl.cancelEnterpriseButton.Content = "Skip setup";

            Loaded += (s, e) => VisualStateManager.GoToState(this, "Connect", true);
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (IWelcomeWizardViewModel)value; }
        }

        /// <summary>
        /// Only the visual state changes; the view model is not touched.
        /// </summary>
        void OnMoveToRepositoriesState(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "Repositories", true);
        }

        void CheckBoxClick(object sender, RoutedEventArgs e)
        {
            var box = ((CheckBox)sender);
            // A null value means indeterminate, so resetting it to false keeps a three-state box
            // from staying in that state after a click.
            if (box.IsChecked == null)
            {
                box.IsChecked = false;
            }
        }

        public IWelcomeWizardViewModel ViewModel
        {
            get { return (IWelcomeWizardViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
