/*
 * Declares a probe that takes an https Uri and yields the resulting certificate and policy errors
 * as an observable.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ReactiveUI;

namespace GitHub.Helpers
{
    public interface IHttpsCertificateProbe
    {
        IObservable<IHttpsCertificateProbeResult> Probe(Uri httpsUri);
    }
}
