using System;
using System.Globalization;
using GitHub.Models;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    /// <summary>
    /// Publishing a private repository failed because a paid account has used every private
    /// repository its plan allows. Free accounts get PrivateRepositoryOnFreeAccountUserError.
    /// </summary>
    public class PrivateRepositoryQuotaExceededUserError : PublishRepositoryUserError
    {
        public PrivateRepositoryQuotaExceededUserError(string errorMessage, string errorCauseOrResolution = null)
            : base(errorMessage, errorCauseOrResolution)
        {
        }

        public static IObservable<RecoveryOptionResult> Throw(IAccount account)
        {
            var cause = String.Format(CultureInfo.CurrentCulture,
                "{0} has used all {1} private repositories of its plan. Upgrade the plan, or publish this repository as a public one.",
                account.Login, account.PrivateReposInPlan);

            return UserError.Throw(new PrivateRepositoryQuotaExceededUserError("No private repositories left", cause));
        }
    }
}
