/*
 * Shows a ScanViewModel's folder, scanning state and found repositories. The view model comes from
 * the DataContext, and the three one-way bindings exist only while the view is active, since each
 * is handed to d and disposed on deactivation.
 */
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views
{
    /// <summary>
    /// The modal shown while a folder is searched for repositories: the folder, a spinner while
    /// the search runs and the repositories found so far.
    /// </summary>
    public partial class ScanView : UserControl, IViewFor<ScanViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ScanViewModel), typeof(ScanView), new PropertyMetadata(null));

        public ScanView()
        {
            InitializeComponent();

            // A DataContext that is not a ScanViewModel, including null, sets ViewModel to null
            // instead of throwing.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ScanViewModel;

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Directory, v => v.directory.Text));
                // IsScanning goes straight to Visibility, relying on ReactiveUI's registered
                // binding converter to turn its value into a Visibility.
                d(this.OneWayBind(ViewModel, vm => vm.IsScanning, v => v.scanSpinner.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.FoundRepositories, v => v.foundRepositories.ItemsSource));
            });
        }

        public ScanViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ScanViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ScanViewModel; }
        }
    }
}
