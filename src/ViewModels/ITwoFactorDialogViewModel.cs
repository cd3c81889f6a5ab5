using System;
using GitHub.Extensions;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    public interface ITwoFactorDialogViewModel
    {
        bool IsShowing { get; }

        /// <summary>
        /// Asks for the code; OK puts it into the error's ChallengeResult and answers
        /// RetryOperation, Cancel answers CancelOperation.
        /// </summary>
        IObservable<RecoveryOptionResult> Show(TwoFactorRequiredUserError error);
    }
}
