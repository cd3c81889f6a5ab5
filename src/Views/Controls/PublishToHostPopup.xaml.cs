using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// The popover that publishes the repository to GitHub or to an enterprise server: per host the sign-in form
    /// until the host is signed in to, then the publish form.
    /// </summary>
    public partial class PublishToHostPopup : UserControl, IViewFor<IPublishToHostPopupViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(IPublishToHostPopupViewModel), typeof(PublishToHostPopup), new PropertyMetadata(null));

        public PublishToHostPopup()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => ViewModel = e.NewValue as IPublishToHostPopupViewModel;

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggedIntoGitHub, v => v.gitHubLogin.Visibility,
                    x => x ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoggedIntoEnterprise, v => v.enterpriseLogin.Visibility,
                    x => x ? Visibility.Collapsed : Visibility.Visible));
            });
        }

        public IPublishToHostPopupViewModel ViewModel
        {
            get { return (IPublishToHostPopupViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IPublishToHostPopupViewModel; }
        }
    }
}
