/*
 * Keeps the typed view model in step with the WPF DataContext, so any object set as DataContext
 * becomes ViewModel through the cast in the handler. While the view is active, two header labels
 * follow the login control's mode, and each label is shown only for its own mode. Both bindings
 * are handed to the activation callback, so they end when the view deactivates.
 */
namespace GitHub.Views
{
    using System;
    using System.Windows;
    using GitHub.ViewModels;
    using ReactiveUI;
    using System.Reactive.Linq;


    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : IViewFor<ILoginViewModel>
    {
        public LoginView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => ViewModel = (ILoginViewModel)e.NewValue;

            this.WhenActivated(d => SetupHeaderLabelBindings(d));
        }

        void SetupHeaderLabelBindings(Action<IDisposable> d)
        {
            // WhenAny turns the mode into a bool whenever ViewModel or its mode changes, and
            // BindTo converts that bool into the label's Visibility.
            d(this.WhenAny(x => x.ViewModel.LoginControlViewModel.LoginMode,
                x => x.Value == LoginMode.DotComOnly)
                .BindTo(this, v => v.dotComOnlyLoginLabel.Visibility));

            d(this.WhenAny(x => x.ViewModel.LoginControlViewModel.LoginMode,
                x => x.Value == LoginMode.EnterpriseOnly)
                .BindTo(this, v => v.enterpriseOnlyLoginLabel.Visibility));
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ILoginViewModel)value; }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ILoginViewModel),
            typeof(LoginView), new PropertyMetadata(null));

        public ILoginViewModel ViewModel
        {
            get { return (ILoginViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
