/*
 * Chooses which sign-in panels show and wires their cancel buttons to the login control view
 * model. The view model comes from the DataContext whenever it changes. On activation, LoginMode
 * decides the visibility of each panel and both cancel buttons run the same command. The bindings
 * go to the activation disposer, so they are released when the view deactivates.
 */
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// The sign-in forms of the hosts not signed in to (the public service, an enterprise server),
    /// each with a cancel button; its data context is the login control view model.
    /// </summary>
    public partial class Login : UserControl, IViewFor<ILoginControlViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ILoginControlViewModel), typeof(Login), new PropertyMetadata(null));

        public Login()
        {
            InitializeComponent();

            // Setting DataContext is how a parent supplies the view model; anything that is not an
            // ILoginControlViewModel, null included, clears ViewModel.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ILoginControlViewModel;

            this.WhenActivated(d =>
            {
                // DotComOrEnterprise shows both panels; DotComOnly shows only this one and
                // EnterpriseOnly only the other, so each mode shows at least one panel.
                d(this.OneWayBind(ViewModel, vm => vm.LoginMode, v => v.dotComLoginPanel.Visibility,
                    mode => mode == LoginMode.DotComOrEnterprise || mode == LoginMode.DotComOnly ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(ViewModel, vm => vm.LoginMode, v => v.enterpriseLoginPanel.Visibility,
                    mode => mode == LoginMode.DotComOrEnterprise || mode == LoginMode.EnterpriseOnly ? Visibility.Visible : Visibility.Collapsed));
                // Through the WPF Command property, each button is enabled only while
                // CancelCommand can execute.
                d(this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.cancelDotComButton));
                d(this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.cancelEnterpriseButton));
            });
        }

        public ILoginControlViewModel ViewModel
        {
            get { return (ILoginControlViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ILoginControlViewModel; }
        }
    }
}
