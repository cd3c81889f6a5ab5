/*
 * Builds a UserError for failed sign-in to the service, shown with the stock error icon, and
 * raises it through UserError.Throw from either fixed text or a translated exception.
 */
using System;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    /// <summary>
    /// This type of <see cref="UserError" /> is used when we have issue about authenticating on our service
    /// </summary>
    public class LoginToGitHubUserError : UserError
    {
        public LoginToGitHubUserError(string errorMessage, string errorCauseOrResolution = null)
            : base(errorMessage, errorCauseOrResolution)
        {
            UserErrorIcon = StockUserErrorIcon.Error;
        }

        public static IObservable<RecoveryOptionResult> Throw(Exception innerException = null)
        {
            // The message and cause come from the shared translator's entry for
            // ErrorType.LoginFailed, given the inner exception, which may be null.
            var xlat = StandardUserErrors.Translator.Value.GetUserErrorTranslation(ErrorType.LoginFailed, innerException);
            return UserError.Throw(new LoginToGitHubUserError(xlat.ErrorMessage, xlat.CauseOrResolution));
        }

        public static IObservable<RecoveryOptionResult> Throw(string errorMessage, string errorCauseOrResolution = null)
        {
            return UserError.Throw(new LoginToGitHubUserError(errorMessage, errorCauseOrResolution));
        }
    }
}
