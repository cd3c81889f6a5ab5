using System;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Like IErrorDialogViewModel, but Show is a method that takes the error rather than a command.
    /// </summary>
    public interface IDialogViewModel
    {
        bool IsShowing { get; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="error">The error to show.</param>
        /// <returns>
        /// Returns an observable result that will return a <see cref="RecoveryOption"/>
        /// from the error on completion.
        /// </returns>
        IObservable<RecoveryOptionResult> Show(UserError error);

        bool HasHeader { get; }
        string Header { get; }
        string Message { get; }
    }
}
