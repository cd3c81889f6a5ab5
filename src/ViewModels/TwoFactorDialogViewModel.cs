/*
 * Collects the code for a two-factor sign-in and turns the user's choice into a retry or cancel
 * answer. Show resets the code, records where the code comes from, raises IsShowing and returns an
 * observable that yields once. OK stores the trimmed code on the error and asks for a retry, while
 * Cancel asks for the operation to be cancelled.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using GitHub.Extensions;
using Octokit;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The shell's dialog for the code of a two-factor sign-in (TwoFactorRequiredUserError).
    /// </summary>
    [Export(typeof(ITwoFactorDialogViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TwoFactorDialogViewModel : ReactiveObject, ITwoFactorDialogViewModel
    {
        bool isShowing;
        string authenticationCode;
        TwoFactorType twoFactorType;

        public TwoFactorDialogViewModel()
        {
            // OK stays disabled while the code is null, empty or only whitespace, so it cannot be
            // pressed before something has been typed.
            OkCommand = ReactiveCommand.Create(this.WhenAny(x => x.AuthenticationCode, x => !string.IsNullOrWhiteSpace(x.Value)));
            CancelCommand = ReactiveCommand.Create();
        }

        public ReactiveCommand<object> OkCommand { get; private set; }
        public ReactiveCommand<object> CancelCommand { get; private set; }

        public string AuthenticationCode
        {
            get { return authenticationCode; }
            set { this.RaiseAndSetIfChanged(ref authenticationCode, value); }
        }

        /// <summary>
        /// Where the code comes from: a text message or the authenticator app.
        /// </summary>
        public TwoFactorType TwoFactorType
        {
            get { return twoFactorType; }
            private set { this.RaiseAndSetIfChanged(ref twoFactorType, value); }
        }

        public bool IsShowing
        {
            get { return isShowing; }
            private set { this.RaiseAndSetIfChanged(ref isShowing, value); }
        }

        public IObservable<RecoveryOptionResult> Show(TwoFactorRequiredUserError error)
        {
            Ensure.ArgumentNotNull(error, nameof(error));

            // Cleared so that a code typed for an earlier challenge is neither shown nor sent
            // again.
            AuthenticationCode = null;
            TwoFactorType = error.TwoFactorType;
            IsShowing = true;

            // The code travels back to the caller on the error object itself, set just before
            // RetryOperation is returned.
            var ok = OkCommand.Select(_ =>
            {
                error.ChallengeResult = new TwoFactorChallengeResult(AuthenticationCode.Trim());
                return RecoveryOptionResult.RetryOperation;
            });
            var cancel = CancelCommand.Select(_ => RecoveryOptionResult.CancelOperation);

            // One answer per Show; the dialog closes however it ends.
            return ok.Merge(cancel).Take(1).Finally(() => IsShowing = false);
        }
    }
}
