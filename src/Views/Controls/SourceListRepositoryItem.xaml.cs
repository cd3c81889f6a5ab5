/*
 * Connects one repository entry in a source list to its view model and shows its name, icon and
 * spinner. The view model comes in through the DataContext or either ViewModel property, and is
 * stored in a dependency property. While the control is active, ReactiveUI keeps four one-way
 * bindings that push values into named child elements.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class SourceListRepositoryItem : IViewFor<ISourceListRepositoryViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(ISourceListRepositoryViewModel), typeof(SourceListRepositoryItem), new PropertyMetadata());

        public SourceListRepositoryItem()
        {
            InitializeComponent();
            // Any DataContext that isn't an ISourceListRepositoryViewModel sets ViewModel to null.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ISourceListRepositoryViewModel;

            // Each binding is handed to d, so it is disposed when the control deactivates and
            // created again on the next activation.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.repositoryName.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Icon, v => v.repositoryIcon.Icon));
                d(this.OneWayBind(ViewModel, vm => vm.ShowIcon, v => v.repositoryIcon.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowProgressSpinner, v => v.progressSpinner.Visibility));
            });
        }

        public ISourceListRepositoryViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ISourceListRepositoryViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Objects of any other type are stored as null rather than rejected.
            set { ViewModel = value as ISourceListRepositoryViewModel; }
        }
    }
}
