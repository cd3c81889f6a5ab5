using GitHub.Extensions;
using GitHub.Primitives;
using System;
using System.Reactive;
using System.Security.Cryptography.X509Certificates;

namespace GitHub.Helpers
{
    /// <summary>
    /// Takes the same X509Certificate2 type that IHttpsCertificateProbeResult exposes, so a probed
    /// certificate can be passed straight in.
    /// </summary>
    public interface ISystemCertificateInstaller
    {
        /// <summary>Installs the certificate to the user's root certificate store if needed.</summary>
        /// <param name="certificate">The certificate to install.</param>
        /// <returns>An observable that completes when the installation is done.</returns>
        IObservable<Unit> InstallCertificateInUserRootStore(X509Certificate2 certificate);
    }
}
