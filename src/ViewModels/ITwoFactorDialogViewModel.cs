using System;
using GitHub.Extensions;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The prompt for a two-factor code when a sign-in asks for one (the shell's TwoFactorDialog).
    /// </summary>
    public interface ITwoFactorDialogViewModel
    {
        bool IsShowing { get; }

        /// <summary>
        /// Completes with RetryOperation once the user has entered a code (the answer is kept in the
        /// error's ChallengeResult), or with CancelOperation.
        /// </summary>
        IObservable<RecoveryOptionResult> Show(TwoFactorRequiredUserError error);
    }
}
