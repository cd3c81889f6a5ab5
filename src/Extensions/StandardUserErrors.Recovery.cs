using System;
using System.Globalization;
using Caliburn.Micro;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    /// <summary>
    /// The user errors that offer a way out: a shell in the repository, the options, or aborting a
    /// sync that stopped halfway.
    /// </summary>
    public static partial class StandardUserErrors
    {
        public static IObservable<RecoveryOptionResult> ShowUserErrorThatRequiresOpeningShellToDebug(this Exception exception, ErrorType errorType, IRepositoryModel repository)
        {
            return ShowUserErrorThatRequiresOpeningShellToDebug(exception, errorType, repository.LocalWorkingDirectory);
        }

        /// <summary>
        /// For failures that only git itself can explain: the user can open a shell in the
        /// working directory and look.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowUserErrorThatRequiresOpeningShellToDebug(this Exception exception, ErrorType errorType, string workingDirectory)
        {
            var translation = Translator.Value.GetUserErrorTranslation(errorType, exception);
            var options = new IRecoveryCommand[] { OpenShellCommand(workingDirectory), CloseCommand() };

            return ThrowUserError(new UserError(translation.ErrorMessage,
                translation.CauseOrResolution + "\r\n\r\nYou can open a shell in the repository to look into it.",
                options, null, exception));
        }

        /// <summary>
        /// For failures that a setting fixes, such as a missing name or email address for commits.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowUserErrorThatRequiresOpeningOptionsToFix(this Exception exception, ErrorType errorType)
        {
            var translation = Translator.Value.GetUserErrorTranslation(errorType, exception);
            var openOptions = new RecoveryCommandWithIcon("Open options", "gear", _ =>
            {
                IoC.Get<IShellViewModel>().ShowOptions();
                return RecoveryOptionResult.CancelOperation;
            });

            return ThrowUserError(new UserError(translation.ErrorMessage, translation.CauseOrResolution,
                new IRecoveryCommand[] { openOptions, CloseCommand() }, null, exception));
        }

        /// <summary>
        /// With a repository the user may abort a merge or rebase that the sync left behind
        /// (RetryOperation: the caller aborts it) or open a shell to finish it by hand.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowUserThatSyncFailed(Exception exception, IRepositoryModel repository = null)
        {
            var translated = Translator.Value.Translate(exception);
            var cause = translated != null
                ? translated.Message
                : "The branch could not be synced with the remote repository. Check your network connection, then try again.";

            IRecoveryCommand[] options = null;
            if (repository != null)
            {
                cause += "\r\n\r\nIf a merge or rebase was left in progress, you can abort it, or open a shell to finish it by hand.";
                options = new IRecoveryCommand[]
                {
                    new RecoveryCommandWithIcon("Abort", "circle_slash", _ => RecoveryOptionResult.RetryOperation),
                    OpenShellCommand(repository.LocalWorkingDirectory),
                    CloseCommand()
                };
            }

            return ThrowUserError(new UserError("Sync failed", cause, options, null, exception));
        }

        public static IObservable<RecoveryOptionResult> ShowUserThatRepoAlreadyExistsOnGitHub(IRepositoryModel existingRepository, IAccount account, IAppContext appContext)
        {
            var heading = String.Format(CultureInfo.CurrentCulture,
                "{0} already has a repository named {1}", account.Login, existingRepository.Name);

            return ThrowUserError(new CreateRepositoryUserError(heading,
                "Choose another name, or clone the existing repository instead."));
        }

        static RecoveryCommandWithIcon OpenShellCommand(string workingDirectory)
        {
            return new RecoveryCommandWithIcon("Open shell", "terminal", _ =>
            {
                IoC.Get<IGitShellLauncher>().StartDefaultShell(workingDirectory);
                return RecoveryOptionResult.CancelOperation;
            });
        }

        static RecoveryCommandWithIcon CloseCommand()
        {
            return new RecoveryCommandWithIcon("Close", "x", _ => RecoveryOptionResult.CancelOperation);
        }
    }
}
