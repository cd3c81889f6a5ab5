/*
 * Builds warning-icon user errors that ask whether to delete a branch that still holds commits
 * which are not merged or not published. Both Throw overloads offer the same two recovery
 * commands: delete, which maps to RetryOperation, and Cancel, which maps to CancelOperation. Each
 * returns the base Throw's observable, so the caller acts on the result the user picks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reactive;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    public class UnmergedCommitsOnBranchUserError : UserError
    {
        public UnmergedCommitsOnBranchUserError(string errorMessage, string errorCauseOrResolution, IEnumerable<IRecoveryCommand> recoveryOptions)
            : base(errorMessage, errorCauseOrResolution, recoveryOptions)
        {
            UserErrorIcon = StockUserErrorIcon.Warning;
        }

        /// <summary>
        /// This overload is for a branch not merged into the default branch, so its message has no
        /// commit count.
        /// </summary>
        public static IObservable<RecoveryOptionResult> Throw()
        {
            // Each RecoveryCommandWithIcon gets a label, an icon name and a function that maps the
            // choice to a RecoveryOptionResult.
            var options = new RecoveryCommandWithIcon[] 
            {
                new RecoveryCommandWithIcon(
                    "Yes, delete this branch",
                    "trashcan",
                    _ => RecoveryOptionResult.RetryOperation),
                 new RecoveryCommandWithIcon(
                    "Cancel",
                    "x",
                    _ => RecoveryOptionResult.CancelOperation),
            };

            var error = new UnmergedCommitsOnBranchUserError(
                "This branch has unmerged commits",
                "This branch has not been merged into the default branch.\r\n\r\nAre you sure you want to continue?",
                options);

            // Within this class, Throw(error) resolves to the static UserError.Throw, whose
            // observable delivers the selected option.
            return Throw(error);
        }

        /// <summary>
        /// This overload is for commits not yet published to the remote, and the count goes into
        /// the message.
        /// </summary>
        public static IObservable<RecoveryOptionResult> Throw(int count)
        {
            // The option array is built again here instead of shared, so this error gets its own
            // command instances.
            var options = new RecoveryCommandWithIcon[] 
            {
                new RecoveryCommandWithIcon(
                    "Yes, delete this branch",
                    "trashcan",
                    _ => RecoveryOptionResult.RetryOperation),
                 new RecoveryCommandWithIcon(
                    "Cancel",
                    "x",
                    _ => RecoveryOptionResult.CancelOperation),
            };

            string message;

            // Only exactly 1 uses the singular wording; any other value, including 0, uses the
            // plural form, for example count 3 gives "There are 3 commits on this branch...".
            if (count == 1)
            {
                message = "There is 1 commit on this branch which has not been published to the remote repository.\r\n\r\nAre you sure you want to continue?";
            }
            else
            {
                message = String.Format(CultureInfo.InvariantCulture,
                    "There are {0} commits on this branch which have not been published to the remote repository.\r\n\r\nAre you sure you want to continue?",
                     count);
            }

            var error = new UnmergedCommitsOnBranchUserError(
                "This branch has unpublished commits",
                message,
                options);

            return Throw(error);
        }
    }
}
