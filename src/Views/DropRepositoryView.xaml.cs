/*
 * WPF code-behind for a drag-and-drop overlay. It takes its view model from the DataContext, and
 * while the view is active it binds the model's flags to the visibility of the control and its
 * three panels. It also binds the repository name to the clone panel's title.
 */
using System.Windows;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views
{
    public partial class DropRepositoryView : IViewFor<IDropRepositoryViewModel>
    {
        public DropRepositoryView()
        {
            InitializeComponent();

            // A DataContext of any other type sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as IDropRepositoryViewModel;

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.IsShowingDragInReposHelp, v => v.Visibility));

                // For example, the name "foo" gives the title "Drop to clone foo".
                d(this.OneWayBind(ViewModel, vm => vm.RepositoryToCloneName, v => v.DropUrlPanel.Title,
                    repoName => "Drop to clone " + repoName));

                d(this.OneWayBind(ViewModel, vm => vm.IsDroppingUrl, v => v.DropUrlPanel.Visibility));

                d(this.OneWayBind(ViewModel, vm => vm.IsDroppingRepository, v => v.DropRepositoryPanel.Visibility));

                d(this.OneWayBind(ViewModel, vm => vm.IsDroppingFolder, v => v.CreateRepositoryPanel.Visibility));
            });
        }

        public IDropRepositoryViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IDropRepositoryViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IDropRepositoryViewModel; }
        }

        /// <summary>
        /// Stored as a dependency property that defaults to null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(IDropRepositoryViewModel), typeof(DropRepositoryView), new PropertyMetadata(null));
    }
}
