/*
 * Hosts a nested diff view. While active, it passes the view model's DiffViewModel to the host
 * control's ViewModel, so the outer view model only has to supply that inner one.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using GitHub.ViewModels;
using System.Reactive.Disposables;

namespace GitHub.Views.Controls
{
    public partial class GitLfsDiffView : UserControl, IViewFor<IGitLfsDiffViewModel>
    {
        public GitLfsDiffView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.DiffViewModel, v => v.host.ViewModel));
            });
        }

        public IGitLfsDiffViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IGitLfsDiffViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Assigning an object that is not an IGitLfsDiffViewModel stores null instead of
            // throwing, because of the as cast.
            set { ViewModel = value as IGitLfsDiffViewModel; }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IGitLfsDiffViewModel), typeof(GitLfsDiffView), new PropertyMetadata());
    }
}
