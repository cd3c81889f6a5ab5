/*
 * Turns failures into ReactiveUI UserErrors and raises them. The two static tables, one text pair
 * per error type and an ordered list of known causes, are handed once to a lazily built
 * ErrorMessageTranslator. The exception-based Show methods ask it for a heading and cause for
 * their error type, exception and message arguments. They adjust that text with a path or
 * directory where they have one, and wrap it in a UserError or in a subclass that a specific tab
 * recognises. ShowUserThatRepoAlreadyExists and ShowUnhandledErrorMessage write their text
 * directly instead. Every method ends in ThrowUserError, so all of them set the same icon and
 * return the observable of the user's chosen recovery option.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Octokit;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    /// <summary>
    /// Shows the user what went wrong. Each Show method builds a UserError and throws it to the
    /// registered handlers (the error dialog, or an inline message area); the returned observable
    /// yields the recovery option the user picked.
    /// </summary>
    public static partial class StandardUserErrors
    {
        // Heading and message per error type; {0}, {1} are filled from the arguments the callers
        // pass with that type.
        static readonly Dictionary<ErrorType, ErrorMessage> userErrorMessages = new Dictionary<ErrorType, ErrorMessage>
        {
            { ErrorType.Global, new ErrorMessage("Something went wrong", "An unexpected error occurred. Please try again.") },
            { ErrorType.AtomLaunchFailed, new ErrorMessage("Could not open Atom", "Make sure Atom is installed, then try again.") },
            { ErrorType.BranchCheckoutFailed, new ErrorMessage("Could not switch branches", "Your uncommitted changes may conflict with the branch you are switching to. Commit or discard them, then try again.") },
            { ErrorType.BranchCreateFailed, new ErrorMessage("Could not create the branch", "Check that the branch name is valid and not already taken, then try again.") },
            { ErrorType.BranchDeleteFailed, new ErrorMessage("Could not delete the branch", "The branch may still be checked out. Switch to another branch and try again.") },
            { ErrorType.BranchPublishFailed, new ErrorMessage("Could not publish the branch", "Check your network connection and that you can push to this repository, then try again.") },
            { ErrorType.BranchUnpublishFailed, new ErrorMessage("Could not unpublish the branch", "The branch could not be deleted from the remote repository. Check your network connection and try again.") },
            { ErrorType.CacheMigrationFailed, new ErrorMessage("Could not move your saved data", "Your saved repository list and settings could not be moved to the new format. Some of them may have to be set again.") },
            { ErrorType.CannotDropFolder, new ErrorMessage("Could not add the dropped folder", "Drop a folder that holds a Git repository, or an empty folder to create a new repository in.") },
            { ErrorType.ClipboardFailed, new ErrorMessage("Could not copy to the clipboard", "Another program may be using the clipboard. Try again in a moment.") },
            { ErrorType.ClonedFailed, new ErrorMessage("Could not clone {0}", "Check your network connection and that you have access to the repository, then try again.") },
            { ErrorType.CommitCreateFailed, new ErrorMessage("Could not commit your changes", "Git could not create the commit.") },
            { ErrorType.CommitFilesLoadFailed, new ErrorMessage("Could not load the commit", "The files changed in this commit could not be read from the repository.") },
            { ErrorType.CommitUndoFailed, new ErrorMessage("Could not undo commit {0}", "The commit \"{1}\" could not be undone.") },
            { ErrorType.CreatePullRequestFailed, new ErrorMessage("Could not create the pull request", "Check that the branch is published and has commits that the base branch lacks, then try again.") },
            { ErrorType.DefaultClonePathInvalid, new ErrorMessage("The default storage directory {0} does not exist", "Choose an existing directory as the default storage directory in the options.") },
            { ErrorType.DeleteEnterpriseServerFailed, new ErrorMessage("Could not remove the server", "The enterprise server could not be removed from the list. Try again.") },
            { ErrorType.DiscardAllChangesFailed, new ErrorMessage("Could not discard your changes", "Some files could not be restored. A file may be open in another program.") },
            { ErrorType.DiscardFileChangesFailed, new ErrorMessage("Could not discard changes to {0}", "The file may be open in another program. Close it and try again.") },
            { ErrorType.EnterpriseConnectFailed, new ErrorMessage("Could not connect to {0}", "Check the address, and that the enterprise server is running and can be reached from this computer.") },
            { ErrorType.GitExtractionFailed, new ErrorMessage("Could not set up Git", "The Git that comes with the program could not be unpacked. Make sure there is free disk space, then restart the program.") },
            { ErrorType.IgnoreFileFailed, new ErrorMessage("Could not ignore {0}", "The .gitignore file could not be changed.") },
            { ErrorType.InvalidRepositoryDirectory, new ErrorMessage("The directory {0} does not exist", "The repository may have been moved or deleted.") },
            { ErrorType.LoadingWorkingDirectoryFailed, new ErrorMessage("Could not load your changes", "The files in the working directory could not be read.") },
            { ErrorType.LoginFailed, new ErrorMessage("Login failed", "Check your username and password, then try again.") },
            { ErrorType.MenuActionFailed, new ErrorMessage("The action failed", "The menu action could not be completed.") },
            { ErrorType.PublishFailed, new ErrorMessage("Could not publish the branch", "Check your network connection and that you can push to this repository, then try again.") },
            { ErrorType.RefreshFailed, new ErrorMessage("Could not refresh the changes", "The list of changed files could not be read again.") },
            { ErrorType.RepoAddFailed, new ErrorMessage("Could not add the repository", "Make sure the folder exists and holds a Git repository, then try again.") },
            { ErrorType.RepoCorrupted, new ErrorMessage("The repository looks damaged", "Git could not read this repository's data.") },
            { ErrorType.RepoCreationFailed, new ErrorMessage("Could not create the repository", "Make sure the folder can be written to, then try again.") },
            { ErrorType.RepoCreationOnGitHubFailed, new ErrorMessage("Could not create the repository on the server", "Check your network connection and the repository name, then try again.") },
            { ErrorType.RepositoryCacheLoadFailed, new ErrorMessage("Could not load the repository", "The saved information about this repository could not be read.") },
            { ErrorType.ResetToCommitFailed, new ErrorMessage("Could not reset to commit {0}", "The branch could not be moved back to that commit.") },
            { ErrorType.SaveRepositorySettingsFailed, new ErrorMessage("Could not save the repository settings", "The settings could not be written to the repository.") },
            { ErrorType.ScanFailed, new ErrorMessage("Could not scan for repositories", "The folder could not be searched for repositories.") },
            { ErrorType.ShareFailed, new ErrorMessage("Could not share the branch", "Check your network connection and that you can push to this repository, then try again.") },
            { ErrorType.ShellFailed, new ErrorMessage("Could not open a shell", "Check the shell chosen in the options, then try again.") },
            { ErrorType.VisualStudioLaunchFailed, new ErrorMessage("Could not open Visual Studio", "Make sure Visual Studio is installed, then try again.") },
        };

        // Causes that explain a failure better than the generic message of its error type. The
        // first that matches the exception wins. The originals are matched against each line of
        // the exception's message (see Translation).
        static readonly Translation[] translations =
        {
            new Translation("Please tell me who you are", "Your name and email address are not set",
                "Git needs your name and email address to make commits. Enter them in the options."),
            new Translation("Configuration value 'user\\.(name|email)'", "Your name and email address are not set",
                "Git needs your name and email address to make commits. Enter them in the options."),
            new Translation("Neither `name` nor `email` should contain angle brackets", "Your name or email address is not valid",
                "Remove the < and > characters from your name and email address in the options."),
            new Translation("being used by another process", "A file is in use",
                "Another program is using the file. Close it and try again."),
            new Translation("Could not resolve host", "Could not reach the server",
                "Check your network connection, then try again."),
            new Translation("Permission denied \\(publickey\\)", "The server did not accept your SSH key",
                "Check that your SSH key is added to your account, then try again."),
            new Translation("name already exists on this account", "The repository already exists",
                "There is already a repository with this name on this account. Choose another name."),
            new Translation<PrivateRepositoryQuotaExceededException>("No private repositories left",
                "Your plan has no private repositories left. Upgrade the plan, or publish the repository as a public one."),
            new Translation<AuthorizationException>("Login failed",
                "Check your username and password, then try again."),
            new Translation<UnauthorizedAccessException>("Access denied",
                "You do not have permission to change this file or folder."),
        };

        /// <summary>
        /// Built on the first Value read, after both static tables are initialised, and shared by
        /// every Show method from then on. Lazy&lt;T&gt; defaults to thread-safe execution, so two
        /// threads raising errors at once still create only one translator.
        /// </summary>
        public static readonly Lazy<ErrorMessageTranslator> Translator =
            new Lazy<ErrorMessageTranslator>(() => new ErrorMessageTranslator(userErrorMessages, translations));

        /// <summary>
        /// For a failure with no exception at hand: the translator gets the error type and message
        /// arguments, and no exception to match causes against.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowUserErrorMessage(ErrorType errorType, params object[] messageArgs)
        {
            // The cast states which overload is meant; the null exception flows through to the
            // translator and becomes the UserError's inner exception.
            return ShowUserErrorMessage((Exception)null, errorType, messageArgs);
        }

        /// <summary>
        /// Extension form, so a catch block can write
        /// ex.ShowUserErrorMessage(ErrorType.IgnoreFileFailed, fileName); the file name then fills
        /// the {0} in "Could not ignore {0}", giving for example "Could not ignore build.log". The
        /// exception is null when this is called through the overload above.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowUserErrorMessage(this Exception exception, ErrorType errorType, params object[] messageArgs)
        {
            // All choice of text happens in the translator; this method only wraps the two strings
            // it returns.
            var translation = Translator.Value.GetUserErrorTranslation(errorType, exception, messageArgs);
            // Keeping the exception as innerException lets handlers and logging reach the original
            // failure while the user sees only the translated text.
            return ThrowUserError(new UserError(translation.ErrorMessage, translation.CauseOrResolution, innerException: exception));
        }

        /// <summary>
        /// Raised as an AddRepositoryUserError, which the add tab shows next to the path.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowRepositoryAddFailure(Exception exception, string path)
        {
            // No message arguments are passed, which matches the RepoAddFailed texts having no
            // placeholders; the path goes into the heading below instead.
            var translation = Translator.Value.GetUserErrorTranslation(ErrorType.RepoAddFailed, exception);
            // With a path the heading names it, for example "C:\src\app" gives "Could not add
            // C:\src\app"; a null or empty path keeps the translator's heading.
            var heading = String.IsNullOrEmpty(path)
                ? translation.ErrorMessage
                : String.Format(CultureInfo.CurrentCulture, "Could not add {0}", path);

            // Only the heading depends on the path; the cause text is the translator's either way.
            return ThrowUserError(new AddRepositoryUserError(heading, translation.CauseOrResolution, innerException: exception));
        }

        /// <summary>
        /// Raised as a CreateRepositoryUserError, which the create tab shows next to the name.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowUserThatRepoAlreadyExists(string repositoryName, string path)
        {
            // Built without the translator, as there is no exception or error type here; both
            // strings are formatted with the current culture.
            var heading = String.Format(CultureInfo.CurrentCulture, "A repository named {0} already exists", repositoryName);
            // For example, name "app" and path "C:\src\app" give the heading "A repository named
            // app already exists" and a cause that names C:\src\app.
            var cause = String.Format(CultureInfo.CurrentCulture,
                "There is already a Git repository at {0}. Choose another name or location.", path);

            // No inner exception: nothing was thrown, so handlers receive the error with only the
            // two texts.
            return ThrowUserError(new CreateRepositoryUserError(heading, cause));
        }

        /// <summary>
        /// The directory, when known, is where the clone was being made; the message names it so
        /// the user can look there.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowCloneError(Exception exception, ErrorType errorType, string repositoryName, string directory)
        {
            // The repository name is the one message argument, filling the {0} of texts such as
            // ClonedFailed's "Could not clone {0}"; errorType lets callers pick another type for
            // the same clone context.
            var translation = Translator.Value.GetUserErrorTranslation(errorType, exception, repositoryName);
            // Only a null directory leaves the cause as it is. Otherwise the directory is added
            // after a blank line: a cause ending "then try again." with directory "C:\src\app"
            // gives that text, an empty line, then "It was being cloned into C:\src\app."
            var cause = directory == null
                ? translation.CauseOrResolution
                : String.Format(CultureInfo.CurrentCulture, "{0}\r\n\r\nIt was being cloned into {1}.", translation.CauseOrResolution, directory);

            // The heading is the translator's, unchanged; only the cause carries the directory.
            return ThrowUserError(new UserError(translation.ErrorMessage, cause, innerException: exception));
        }

        /// <summary>
        /// For an exception that nothing handled: the program closes once the user has read this.
        /// </summary>
        public static IObservable<RecoveryOptionResult> ShowUnhandledErrorMessage(this Exception exception)
        {
            // Fixed text, not looked up in the translator; the exception only travels as the inner
            // exception for handlers and logging.
            return ThrowUserError(new UserError("Something went wrong and the program has to close",
                "An unexpected error occurred. The details are in the log.", innerException: exception));
        }

        /// <summary>
        /// Single exit for every Show method in this class, so all their errors carry the same icon
        /// before any handler sees them.
        /// </summary>
        static IObservable<RecoveryOptionResult> ThrowUserError(UserError userError)
        {
            // Set before Throw so the icon is already in place when the error reaches the
            // registered handlers.
            userError.UserErrorIcon = StockUserErrorIcon.Error;
            // Returns UserError.Throw's observable unchanged; it yields the recovery option result
            // that the handling code settles on.
            return UserError.Throw(userError);
        }
    }
}
