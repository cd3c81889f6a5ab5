/*
 * An error subtype that carries a publish failure's message and cause with the error icon, for
 * accounts on the free plan.
 */
using System.Reactive;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    public class PrivateRepositoryOnFreeAccountUserError : PublishRepositoryUserError
    {
        public PrivateRepositoryOnFreeAccountUserError(string errorMessage, string errorCauseOrResolution = null) : base(errorMessage, errorCauseOrResolution)
        {
            UserErrorIcon = StockUserErrorIcon.Error;
        }
    }
}
