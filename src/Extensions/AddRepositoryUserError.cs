/*
 * Defines a ReactiveUI user error for adding a repository. Every constructor argument goes
 * straight to the UserError base, and all arguments except the message are optional.
 */
using System.Collections.Generic;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    public class AddRepositoryUserError : UserError
    {
        public AddRepositoryUserError(string errorMessage,
            string errorCauseOrResolution = null,
            IEnumerable<IRecoveryCommand> recoveryOptions = null,
            Dictionary<string, object> contextInfo = null,
            System.Exception innerException = null) :
            base(errorMessage, errorCauseOrResolution, recoveryOptions, contextInfo, innerException)
        {
        }
    }
}
