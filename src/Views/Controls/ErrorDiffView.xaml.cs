/*
 * Shows an error message and a button wired to the view model's contact-support command. While the
 * control is active, the message text block is hidden when the message is null and otherwise shows
 * that text.
 */
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;
using System.Reactive.Disposables;

namespace GitHub.Views.Controls
{
    public partial class ErrorDiffView : UserControl, IViewFor<IErrorDiffViewModel>
    {
        public ErrorDiffView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                d(this.BindCommand(ViewModel, vm => vm.ContactGitHubSupport, v => v.contactGitHubSupport));

                // A null message collapses the text block so it takes no layout space. An empty
                // string is not null, so the block stays visible with no text.
                d(this.OneWayBind(ViewModel, vm => vm.ErrorMessage, v => v.errorMessage.Visibility, x => x == null ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, vm => vm.ErrorMessage, v => v.errorMessage.Text));
            });
        }

        public IErrorDiffViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IErrorDiffViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IErrorDiffViewModel; }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IErrorDiffViewModel), typeof(ErrorDiffView), new PropertyMetadata());
    }
}
