/*
 * Wraps Octokit's two-factor exception as a ReactiveUI UserError, keeping its message, the
 * exception as inner error and its TwoFactorType; handlers may set ChallengeResult, and Throw
 * passes this error to UserError.Throw.
 */
using System.Windows;
using Octokit;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    public class TwoFactorRequiredUserError : UserError
    {
        public TwoFactorRequiredUserError(TwoFactorRequiredException exception) : base(exception.Message, null, null, null, exception)
        {
            TwoFactorType = exception.TwoFactorType;
        }

        public TwoFactorType TwoFactorType { get; private set; }
        public TwoFactorChallengeResult ChallengeResult { get; set; }

        public System.IObservable<ReactiveUI.Xaml.RecoveryOptionResult> Throw()
        {
            return UserError.Throw(this);
        }
    }
}
