/*
 * A WPF user control that shows buttons for opening the current item in Visual Studio or Atom,
 * driven by an IOpenInExistingProgramViewModel. All bindings are created inside WhenActivated, and
 * each one is handed to the disposal callback, so they are torn down when the view deactivates and
 * rebuilt on the next activation.
 */
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.UI;
using GitHub.ViewModels;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for OpenInEditorButton.xaml
    /// </summary>
    public partial class OpenInEditorButton : UserControl, IViewFor<IOpenInExistingProgramViewModel>
    {
        public OpenInEditorButton()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.CanOpenInVisualStudio, v => v.visualStudioPanel.Visibility));
                // The None hint shows the list toggle when ShowListSelector is true, while the
                // Inverse hint below hides the single button in that case, so the two Visual
                // Studio buttons swap places.
                d(this.OneWayBind(ViewModel, vm => vm.ShowListSelector, v => v.openInVisualStudioList.Visibility,
                    () => true, BooleanToVisibilityHint.None));
                d(this.BindCommand(ViewModel, vm => vm.OpenDefaultSolutionInVisualStudioCommand, v => v.openInVisualStudioSingle));
                d(this.OneWayBind(ViewModel, vm => vm.ShowListSelector, v => v.openInVisualStudioSingle.Visibility,
                    () => false, BooleanToVisibilityHint.Inverse));
                d(this.OneWayBind(ViewModel, vm => vm.VisualStudioTooltip, v => v.openInVisualStudioSingle.ToolTip));
                d(this.OneWayBind(ViewModel, vm => vm.VisualStudioTooltip, v => v.openInVisualStudioList.ToolTip));
                d(this.OneWayBind(ViewModel, vm => vm.OpenInAtomCommand, v => v.openInAtom.Command));
                d(this.OneWayBind(ViewModel, vm => vm.AtomToolTip, v => v.openInAtom.ToolTip));
                d(this.OneWayBind(ViewModel, vm => vm.CanOpenInAtom, v => v.openInAtom.Visibility));

                // This binding is two-way, so checking the list toggle sets IsPopupVisible and a
                // view model change unchecks it.
                d(this.Bind(ViewModel, vm => vm.IsPopupVisible, v => v.openInVisualStudioList.IsChecked));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of another type is stored as null rather than throwing.
            set { ViewModel = value as IOpenInExistingProgramViewModel; }
        }

        public IOpenInExistingProgramViewModel ViewModel { get; set; }
    }
}
