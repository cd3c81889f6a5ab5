namespace GitHub.IO
{
    /// <summary>
    /// git could not verify the server's certificate.
    /// </summary>
    public class SslCertificateGitException : ProcessException
    {
        public SslCertificateGitException(ProcessException processException)
            : base(processException)
        {
        }
    }
}
