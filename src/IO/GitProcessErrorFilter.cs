using System;
using System.Reactive.Linq;
using GitHub.Extensions;

namespace GitHub.IO
{
    /// <summary>
    /// Turns a failed git process into the exception for what went wrong, recognized by the
    /// messages git and the remote print. A failure it does not recognize stays a
    /// ProcessException.
    /// </summary>
    public static class GitProcessErrorFilter
    {
        public static IObservable<T> TryReparseProcessException<T>(this IObservable<T> source)
        {
            return source.Catch<T, ProcessException>(ex => Observable.Throw<T>(Reparse(ex)));
        }

        static Exception Reparse(ProcessException ex)
        {
            if (ex.GetType() != typeof(ProcessException)) return ex;

            var output = ex.Output ?? string.Empty;

            // A rebase prints the same CONFLICT lines as a merge, so it is told apart first.
            if (Contains(output, "could not apply") || Contains(output, "git rebase --continue"))
                return new MergeConflictsInRebaseGitException(ex);
            if (Contains(output, "CONFLICT (") || Contains(output, "Automatic merge failed"))
                return new MergeConflictsGitException(ex);
            if (Contains(output, "would be overwritten by merge") || Contains(output, "You have unstaged changes")
                || Contains(output, "Your index contains uncommitted changes"))
                return new PullWithWorkingDirectoryChangesGitException(ex);
            if (Contains(output, "already exists") && Contains(output, "a branch named"))
                return new BranchAlreadyExistsException(ex);
            if (Contains(output, "SSL certificate problem") || Contains(output, "server certificate verification failed"))
                return new SslCertificateGitException(ex);
            if (Contains(output, "Authentication failed for") || Contains(output, "could not read Username")
                || Contains(output, "The requested URL returned error: 401"))
                return new BadHTTPSKeyGitException(ex);
            if (Contains(output, "Permission denied (publickey") || (Contains(output, "remote: Permission to") && Contains(output, "denied"))
                || Contains(output, "The requested URL returned error: 403"))
                return new PermissionDeniedException(ex);

            if (Contains(output, "couldn't find remote ref"))
                return new RemoteBranchDoesNotExistException(ex.Message);

            return ex;
        }

        static bool Contains(string output, string text)
        {
            return output.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
