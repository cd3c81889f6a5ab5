/*
 * Asks the user whether deleting a local branch should also delete the branch of the same name on
 * the remote. It does this with a question-icon user error that offers three recovery commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    public class DeleteRemoteBranchUserError : UserError
    {
        public DeleteRemoteBranchUserError(string errorMessage,
            string errorCauseOrResolution,
            IEnumerable<IRecoveryCommand> recoveryOptions) :
            base(errorMessage, errorCauseOrResolution, recoveryOptions, null, null)
        {
            UserErrorIcon = StockUserErrorIcon.Question;
        }

        /// <summary>
        /// Hides the base Throw. The user's choice comes back as a RecoveryOptionResult:
        /// RetryOperation means delete both, CancelOperation means delete only the local branch,
        /// and FailOperation means cancel. Callers must read the results in that sense.
        /// </summary>
        public static new IObservable<RecoveryOptionResult> Throw(string remoteBranchRef)
        {
            var recoveryOptions = new[]
            {
                new RecoveryCommandWithIcon("Yes, delete both", "trashcan", _ => RecoveryOptionResult.RetryOperation),
                new RecoveryCommandWithIcon("Delete local only", "device_desktop", _ => RecoveryOptionResult.CancelOperation),
                new RecoveryCommandWithIcon("Cancel", "x", _ => RecoveryOptionResult.FailOperation)
            };

            // The remote ref name goes into the cause text, and the question follows after a blank
            // line.
            var desc = String.Format(CultureInfo.InvariantCulture,
                "You can remove the '{0}' branch from the remote repository, or just remove your local branch. \r\n\r\n" +
                "What would you like to do?", remoteBranchRef);

            return Throw(new DeleteRemoteBranchUserError("This branch also exists on the remote", desc, recoveryOptions));
        }
    }
}
