/*
 * Reports a repository that cannot be found as a user error with the error icon. The error can be
 * built from a MissingRepositoryException or from a plain message.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    public class MissingRepositoryUserError : UserError
    {
        public MissingRepositoryUserError(string errorMessage, string errorCauseOrResolution = null) :
            base(errorMessage, errorCauseOrResolution, null, null, null)
        {
            UserErrorIcon = StockUserErrorIcon.Error;
        }

        /// <summary>
        /// Builds the message from the exception's RepositoryDirectory alone; the exception itself
        /// is not passed on as the inner exception.
        /// </summary>
        public static IObservable<RecoveryOptionResult> Throw(MissingRepositoryException innerException)
        {
            var errorMessage = String.Format(CultureInfo.InvariantCulture,
                "No repository was found at '{0}'.", innerException.RepositoryDirectory);

            return Throw(new MissingRepositoryUserError(errorMessage));
        }

        /// <summary>
        /// Hides the base static Throw, so the raised error is this subtype rather than a plain
        /// UserError.
        /// </summary>
        public static new IObservable<RecoveryOptionResult> Throw(string errorMessage, string errorCauseOrResolution = null)
        {
            return Throw(new MissingRepositoryUserError(errorMessage, errorCauseOrResolution));
        }
    }
}
