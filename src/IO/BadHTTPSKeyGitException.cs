namespace GitHub.IO
{
    /// <summary>
    /// The server refused the credentials that git sent over HTTPS.
    /// </summary>
    public class BadHTTPSKeyGitException : ProcessException
    {
        public BadHTTPSKeyGitException(ProcessException processException)
            : base(processException)
        {
        }
    }
}
