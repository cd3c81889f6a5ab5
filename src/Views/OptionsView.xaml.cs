/*
 * Options panel that mirrors an options view model, which it takes from the DataContext. It asks
 * the view model to refresh its settings once the control has loaded. While the view is active,
 * ReactiveUI bindings push the logged-in hosts, the usage-data checkbox, the theme panels and the
 * save button text, and pick which login buttons are visible from the login mode. Each binding is
 * handed to the activation callback, so it is disposed when the view deactivates.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Views
{
    public partial class OptionsView : UserControl, IViewFor<IOptionsViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, defaulting to null, so the typed and the untyped IViewFor
        /// accessors read and write the same value.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(IOptionsViewModel),
            typeof(OptionsView),
            new PropertyMetadata(null));


        public OptionsView()
        {
            InitializeComponent();
            // A DataContext that is not an IOptionsViewModel makes this cast throw, and a null
            // DataContext clears ViewModel.
            DataContextChanged += (s, e) => ViewModel = (IOptionsViewModel)e.NewValue;
            Loaded += (s, e) =>
            {
                // If no DataContext has arrived by the time Loaded fires, the refresh is skipped
                // rather than failing.
                if (ViewModel != null)
                {
                    ViewModel.RefreshingSettings();
                }
            };
            this.WhenActivated(d =>
            {
                d(this.WhenAny(x => x.ViewModel.LoggedInUsers, x => x.Value)
                    .BindTo(this, x => x.loggedInHosts.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SendUsageData, v => v.SendUsageCheckBox.IsChecked));

                // The panel is hidden only for LoginMode.None. For example, DotComOrEnterprise
                // shows the generic button and the not-logged-in label, while DotComOnly and
                // EnterpriseOnly each show just their own button.
                d(this.WhenAny(x => x.ViewModel.LoginControlViewModel.LoginMode, loginMode => loginMode.Value)
                    .Select(x => x != LoginMode.None)
                    .Select(visible => visible ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.loginButtonsPanel.Visibility));

                d(this.WhenAny(x => x.ViewModel.LoginControlViewModel.LoginMode, x => x.Value)
                    .Select(x => x == LoginMode.DotComOrEnterprise)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.genericLoginButton.Visibility));

                d(this.WhenAny(x => x.ViewModel.LoginControlViewModel.LoginMode, x => x.Value)
                    .Select(x => x == LoginMode.DotComOrEnterprise)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.notLoggedInLabel.Visibility));

                d(this.WhenAny(x => x.ViewModel.LoginControlViewModel.LoginMode, x => x.Value)
                    .Select(x => x == LoginMode.DotComOnly)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.dotComLoginButton.Visibility));

                d(this.WhenAny(x => x.ViewModel.LoginControlViewModel.LoginMode, x => x.Value)
                    .Select(x => x == LoginMode.EnterpriseOnly)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.enterpriseLoginButton.Visibility));

                // The generic and dot-com buttons both trigger GotoLoginCommand, and only the
                // enterprise button has its own command.
                d(this.BindCommand(ViewModel, x => x.GotoLoginCommand, x => x.genericLoginButton));
                d(this.BindCommand(ViewModel, x => x.GotoLoginCommand, x => x.dotComLoginButton));
                d(this.BindCommand(ViewModel, x => x.GotoEnterpriseLoginCommand, x => x.enterpriseLoginButton));
                d(this.BindCommand(ViewModel, x => x.Scan, x => x.scanButton));

                d(this.OneWayBind(ViewModel, vm => vm.ShowThemeHasChanged, v => v.themeChangePanel.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowThemeSelection, v => v.themePanel.Visibility));

                d(this.OneWayBind(ViewModel, vm => vm.SaveButtonText, v => v.Update.Content));
            });
        }

        public IOptionsViewModel ViewModel
        {
            get { return (IOptionsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Untyped access used through IViewFor. The setter casts, so a value of another type
        /// throws.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (IOptionsViewModel)value; }
        }
    }
}
