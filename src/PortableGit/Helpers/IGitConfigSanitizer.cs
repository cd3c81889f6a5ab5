using System;

namespace GitHub.PortableGit.Helpers
{
    public interface IGitConfigSanitizer
    {
        /// <summary>
        /// Mends the user's git configuration: an empty proxy goes, and a missing name or email
        /// for commits is taken from the account.
        /// </summary>
        void Sanitize(Func<string> getName, Func<string> getEmail);
    }
}
