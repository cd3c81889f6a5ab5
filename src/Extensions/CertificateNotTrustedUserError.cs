/*
 * Wraps an untrusted server certificate and its SSL policy errors in a ReactiveUI user error, so
 * handlers can inspect both.
 */
using System.Security.Cryptography.X509Certificates;
using ReactiveUI.Xaml;
using System.Net.Security;
using System;

namespace GitHub.Extensions
{
    public class CertificateNotTrustedUserError : UserError
    {
        public X509Certificate2 Certificate { get; private set; }

        public SslPolicyErrors Errors { get; private set; }

        public CertificateNotTrustedUserError(X509Certificate2 cert, SslPolicyErrors sslPolicyErrors) :
            base("Server certificate is not trusted", null, null, null, null)
        {
            Certificate = cert;
            Errors = sslPolicyErrors;
        }

        /// <summary>
        /// Raises this instance through the static UserError.Throw and returns the observable of
        /// the recovery option a handler picks.
        /// </summary>
        public IObservable<RecoveryOptionResult> Throw()
        {
            return UserError.Throw(this);
        }
    }
}
