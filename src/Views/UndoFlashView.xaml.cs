/*
 * Shows an UndoUserError's message and ties its DoUndo command to the undo button. Both bindings
 * are made once in the constructor, with no activation scope, and ReactiveUI's bindings follow
 * later changes of ViewModel.
 */
using System.Windows;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.Views
{
    /// <summary>
    /// The banner that tells what was just done and offers to undo it.
    /// </summary>
    public partial class UndoFlashView : IViewFor<UndoUserError>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(UndoUserError), typeof(UndoFlashView), new PropertyMetadata(null));

        public UndoFlashView()
        {
            InitializeComponent();

            this.OneWayBind(ViewModel, vm => vm.ErrorMessage, v => v.message.Text);
            this.BindCommand(ViewModel, vm => vm.DoUndo, v => v.undoButton);
        }

        public UndoUserError ViewModel
        {
            get { return (UndoUserError)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type leaves the view with no view model.
            set { ViewModel = value as UndoUserError; }
        }
    }
}
