/*
 * Raises failures to publish a repository to GitHub as ReactiveUI user errors with the error icon.
 * The exception-based Throw gets its message and cause from the shared translator for
 * RepoCreationOnGitHubFailed, while the string-based Throw uses the caller's text. Both return the
 * base Throw's observable of the recovery option that was chosen. ThrowPrivateQuotaExceeded uses
 * the account's plan to choose between the free-account subtype and
 * PrivateRepositoryQuotaExceededUserError.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using ReactiveUI.Xaml;
using Octokit;
using GitHub.Models;

namespace GitHub.Extensions
{
    public class PublishRepositoryUserError : UserError
    {
        public PublishRepositoryUserError(string errorMessage, string errorCauseOrResolution = null) : base(errorMessage, errorCauseOrResolution)
        {
            UserErrorIcon = StockUserErrorIcon.Error;
        }

        /// <summary>
        /// The new keyword hides UserError.Throw, so callers must name this type to get the
        /// translated publish message; innerException defaults to null.
        /// </summary>
        public static new IObservable<RecoveryOptionResult> Throw(Exception innerException = null)
        {
            var translation = StandardUserErrors.Translator.Value.GetUserErrorTranslation(
                ErrorType.RepoCreationOnGitHubFailed,
                innerException);

            return Throw(new PublishRepositoryUserError(translation.ErrorMessage, translation.CauseOrResolution));
        }

        public static new IObservable<RecoveryOptionResult> Throw(string errorMessage, string errorCauseOrResolution = null)
        {
            return Throw(new PublishRepositoryUserError(errorMessage, errorCauseOrResolution));
        }

        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "Because no. It's only for that kind of exception")]
        public static void ThrowPrivateQuotaExceeded(PrivateRepositoryQuotaExceededException exception, IAccount account)
        {
            // Free-plan accounts get the translated publish error; all other accounts get the
            // quota error built from the account.
            if (account.IsOnFreePlan)
            {
                var translation = StandardUserErrors.Translator.Value.GetUserErrorTranslation(
                    ErrorType.RepoCreationOnGitHubFailed,
                    exception);

                // The returned observable is dropped because this method returns void.
                Throw(new PrivateRepositoryOnFreeAccountUserError(translation.ErrorMessage, translation.CauseOrResolution));
                return;
            }

            Extensions.PrivateRepositoryQuotaExceededUserError.Throw(account);
        }
    }
}
