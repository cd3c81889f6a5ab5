/*
 * Defines user-facing error types for failed repository creation and for failed sign-in to an
 * enterprise host. The sign-in error's Throw helpers take the standard login-failed wording from
 * the shared translator and raise the error through ReactiveUI's UserError.Throw. They return the
 * observable of the recovery option the user picks.
 */
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using GitHub.Models;

namespace GitHub.Extensions
{
    public class CreateRepositoryUserError : UserError
    {
        public CreateRepositoryUserError(
            string errorMessage,
            string errorCauseOrResolution = null,
            IEnumerable<IRecoveryCommand> recoveryOptions = null,
            Dictionary<string, object> contextInfo = null,
            Exception innerException = null)
            : base(errorMessage, errorCauseOrResolution, recoveryOptions, contextInfo, innerException)
        { }
    }

    public class LoginToEnterpriseHostUserError : UserError
    {
        public LoginToEnterpriseHostUserError(string errorMessage, string errorCauseOrResolution = null)
            : base(errorMessage, errorCauseOrResolution)
        {
            // Marks sign-in failures with the stock error icon.
            UserErrorIcon = StockUserErrorIcon.Error;
        }

        /// <summary>
        /// Hides UserError.Throw. Both the message and the cause come from translating the
        /// login-failed type for the given exception, which may be null.
        /// </summary>
        new public static IObservable<RecoveryOptionResult> Throw(Exception innerException = null)
        {
            var translated = StandardUserErrors.Translator.Value.GetUserErrorTranslation(
                ErrorType.LoginFailed,
                innerException);

            return UserError.Throw(new LoginToEnterpriseHostUserError(
                translated.ErrorMessage,
                translated.CauseOrResolution));
        }

        public static IObservable<RecoveryOptionResult> Throw(string errorMessage, string errorCauseOrResolution = null)
        {
            var translated = StandardUserErrors.Translator.Value.GetUserErrorTranslation(ErrorType.LoginFailed, null);

            // A cause given by the caller wins, and the standard login-failed cause is used only
            // when none is given; the message is always the caller's.
            return UserError.Throw(new LoginToEnterpriseHostUserError(errorMessage, errorCauseOrResolution ?? translated.CauseOrResolution));
        }
    }
}
