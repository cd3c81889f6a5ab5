/*
 * Dialog that answers a password-required error with an observable recovery result.
 */
using System;
using GitHub.Extensions;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    public interface IPasswordDialogViewModel
    {
        bool IsShowing { get; }
        IObservable<RecoveryOptionResult> Show(PasswordRequiredUserError error);
    }
}
