/*
 * Shows the view model's empty message in a header text block. The view model is held in a WPF
 * dependency property, and the binding exists only while the control is activated.
 */
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;
using System.Reactive.Disposables;

namespace GitHub.Views.Controls
{
    public partial class EmptyDiffView : UserControl, IViewFor<IEmptyDiffViewModel>
    {
        public EmptyDiffView()
        {
            InitializeComponent();
            // Each binding passed to d is disposed when the control deactivates, so it cannot
            // outlive the visual tree.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.EmptyMessage, v => v.headerText.Text));
            });
        }

        public IEmptyDiffViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IEmptyDiffViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IEmptyDiffViewModel; }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IEmptyDiffViewModel), typeof(EmptyDiffView), new PropertyMetadata());
    }
}
