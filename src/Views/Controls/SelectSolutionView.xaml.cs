/*
 * Shows a popup-style list of solutions and lets the user pick one by hovering and clicking. The
 * view model's IsPopupVisible sets the control's visibility, and AvailableSolutions fills the
 * list. The list selection is bound both ways to SelectedSolutionViewModelImmediate. Moving the
 * pointer over a row selects that row, and releasing the mouse button runs the view model's Accept
 * command. The arrow's horizontal position follows ArrowOffset. Every subscription is registered
 * with the activation callback, so all of them end together on deactivation.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using GitHub.Extensions;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using ReactiveUI.Xaml;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for SelectSolutionView.xaml
    /// </summary>
    public partial class SelectSolutionView : UserControl, IViewFor<IOpenInExistingProgramViewModel>
    {
        /// <summary>
        /// Left offset of the arrow, in device-independent units, with a default of 60.
        /// </summary>
        public static readonly DependencyProperty ArrowOffsetProperty = DependencyProperty.Register(
            "ArrowOffset", 
            typeof(double), 
            typeof(SelectSolutionView), 
            new PropertyMetadata(60.0));

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", 
            typeof(IOpenInExistingProgramViewModel), 
            typeof(SelectSolutionView), 
            new PropertyMetadata(null));

        public SelectSolutionView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, x => x.IsPopupVisible, x => x.Visibility));
                d(this.OneWayBind(ViewModel, x => x.AvailableSolutions, x => x.solutionsList.ItemsSource));
                d(this.Bind(ViewModel, x => x.SelectedSolutionViewModelImmediate, x => x.solutionsList.SelectedItem));
                // For example, an ArrowOffset of 60 gives Thickness(60, 0, 0, -7): the arrow sits
                // 60 units from the left and extends 7 units below its slot.
                d(this.WhenAny(x => x.ArrowOffset, x => x.Value)
                    .Select(x => new Thickness(x, 0, 0, -7))
                    .BindTo(this, x => x.Arrow.Margin));

                WireUpMouseEvents(d);
            });
        }

        public double ArrowOffset
        {
            get { return (double)GetValue(ArrowOffsetProperty); }
            set { SetValue(ArrowOffsetProperty, value); }
        }

        public IOpenInExistingProgramViewModel ViewModel
        {
            get { return (IOpenInExistingProgramViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IOpenInExistingProgramViewModel; }
        }

        void WireUpMouseEvents(Action<IDisposable> d)
        {
            // The event is marked handled so it goes no further, and then Accept is invoked
            // through ReactiveUI, which checks the command's CanExecute first.
            d(solutionsList.Events().MouseUp
                .Do(x => x.Handled = true)
                .InvokeCommand(this, x => x.ViewModel.Accept));

            // The empty Subscribe only activates the Do side effect, which runs once per mouse
            // move.
            d(solutionsList.Events().MouseMove.Do(e =>
            {
                var hit = (DependencyObject)e.OriginalSource;
                // A Run is text content rather than a layout element, so the parent search starts
                // from the element that holds the Run.
                if (e.OriginalSource.GetType().IsAssignableFrom(typeof(Run)))
                {
                    var hitContainer = (Run)e.OriginalSource;
                    hit = hitContainer.Parent;
                }

                var item = WpfHelper.FindVisualParent<ListBoxItem>(hit);
                // When the pointer is over no item, such as empty list space, the selection stays
                // as it was.
                if (item == null) return;

                // Hover changes the selection by index, and the two-way binding passes that
                // selection on to SelectedSolutionViewModelImmediate.
                solutionsList.SelectedIndex = solutionsList.ItemContainerGenerator.IndexFromContainer(item);
            }).Subscribe());
        }
    }
}
