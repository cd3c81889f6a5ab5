/*
 * Pairs an X509Certificate2 with SslPolicyErrors flags; SslPolicyErrors.None means no policy error
 * was reported.
 */
using System.Net.Security;
using System.Reactive;
using System.Security.Cryptography.X509Certificates;


namespace GitHub.Helpers
{
    public interface IHttpsCertificateProbeResult
    {
        X509Certificate2 Certificate { get; }
        SslPolicyErrors Errors { get; }
    }
}
