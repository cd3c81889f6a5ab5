/*
 * Probes an HTTPS endpoint with a single GET and captures, inside the TLS validation callback, the
 * server certificate and its SslPolicyErrors. The handler and client are created for each
 * subscription and disposed with it. A request failure with an AuthenticationException anywhere in
 * its inner chain is swallowed, so a rejected certificate still yields a result, while other
 * failures reach the subscriber. The result is then built from whatever the callback captured.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using GitHub.Extensions;
using NLog;
using ReactiveUI;

namespace GitHub.Helpers
{
    /// <summary>
    /// <see cref="IHttpsCertificateProbe"/> implementation that uses
    /// <see cref="HttpClient"/> to connect to url.  Returns the remote
    /// cert and any of the errors encountered when validating it.
    /// </summary>
    [Export(typeof(IHttpsCertificateProbe))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HttpsCertificateProbe : IHttpsCertificateProbe
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Connect to an HTTPS URI and collect the validation errors present on a certificate.
        /// </summary>
        /// <param name="httpsUri">An https url</param>
        /// <returns>A boxed result, most importantly containing the certificate used to connect
        /// and any validation errors it may have had.</returns>
        public IObservable<IHttpsCertificateProbeResult> Probe(Uri httpsUri)
        {
            Ensure.ArgumentNotNull(httpsUri, nameof(httpsUri));
            // One five-second limit bounds both the Rx Timeout and the handler's read/write
            // timeout.
            var timeout = TimeSpan.FromSeconds(5);

            // A non-https URI is rejected synchronously, before any observable is returned.
            if (!String.Equals(httpsUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("URI must be using the https scheme", nameof(httpsUri));
            }

            // The outer Using owns the handler, and the client is built with disposeHandler false,
            // so only that outer Using disposes it.
            return Observable.Using(() => new WebRequestHandler(), handler =>
                Observable.Using(
                        () => new HttpClient(handler, false),
                        client =>
                        {
                            log.Info(CultureInfo.InvariantCulture, "Probing certificate for '{0}'", httpsUri);

                            // These locals are written by the callback closure, and if the
                            // callback never runs, the result carries a null certificate and None.
                            X509Certificate2 certificate = null;
                            var certificateErrors = System.Net.Security.SslPolicyErrors.None;

                            handler.ServerCertificateValidationCallback = (sender, cert, chain, err) =>
                            {
                                certificate = new X509Certificate2(cert);
                                certificateErrors = err;
                                log.Info(CultureInfo.InvariantCulture, "Certificate validation errors for '{0}': {1}", httpsUri, err);
                                // Chain details are logged only when chain errors are the sole
                                // flag, and combined flags skip this loop.
                                if (err == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
                                {
                                    foreach (var status in chain.ChainStatus)
                                    {
                                        log.Info(CultureInfo.InvariantCulture, "Chain status: {0} - '{1}'", status.Status, status.StatusInformation);
                                    }
                                }
                                // Returning false on any error fails the handshake, but the
                                // certificate and errors have already been captured by then.
                                return err == System.Net.Security.SslPolicyErrors.None;
                            };
                            // Redirects are not followed, so the certificate examined belongs to
                            // httpsUri itself.
                            handler.AllowAutoRedirect = false;
                            // ReadWriteTimeout takes milliseconds, so five seconds becomes 5000.
                            handler.ReadWriteTimeout = (int)timeout.TotalMilliseconds;

                            // The async Using form passes a cancellation token to GetAsync and
                            // disposes the response, and on success it emits a single Unit.
                            return Observable.Using(cancellationToken => client.GetAsync(httpsUri, cancellationToken), (_, __) =>
                                    Task.FromResult(Observable.Return(Unit.Default)))
                                .Timeout(timeout)
                                .SubscribeOn(RxApp.TaskpoolScheduler)
                                .Catch((HttpRequestException ex) =>
                                {
                                    Exception inner = ex;
                                    // The loop walks the inner-exception chain and stops at the
                                    // first AuthenticationException, replacing the error with an
                                    // empty sequence.
                                    do
                                    {
                                        if (inner is AuthenticationException)
                                        {
                                            return Observable.Empty<Unit>();
                                        }
                                        inner = inner.InnerException;
                                    }
                                    while (inner != null);
                                    // Any other HttpRequestException is rethrown, and a
                                    // TimeoutException is not caught here at all.
                                    return Observable.Throw<Unit>(ex);
                                })
                                .ContinueAfter(() => Observable.Return(new HttpsCertificateProbeResult(certificate, certificateErrors)));
                        }));
        }
    }

    /// <summary>
    /// Hold the validation result.
    /// </summary>
    public class HttpsCertificateProbeResult : IHttpsCertificateProbeResult
    {
        public X509Certificate2 Certificate { get; private set; }
        public System.Net.Security.SslPolicyErrors Errors { get; private set; }

        public HttpsCertificateProbeResult(X509Certificate2 certificate, System.Net.Security.SslPolicyErrors errors)
        {
            Certificate = certificate;
            Errors = errors;
        }
    }
}
