using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Counterpart to IDialogViewModel that is shown through a command and keeps the UserError it
    /// displays.
    /// </summary>
    public interface IErrorDialogViewModel
    {
        
        /// <summary>
        /// This command is used to actually show the error to the user with a given recovery option.
        /// </summary>
        ReactiveCommand<RecoveryOptionResult> Show { get; }

        /// <summary>
        /// The error to be shown to the user.
        /// </summary>
        UserError Error { get; }

        bool IsShowing { get; }
        string Header { get; }
        string Message { get; }
        string ErrorMessage { get; }
    }
}
