/*
 * Adds an X509 certificate to the current user's root certificate store. The work is wrapped in a
 * deferred observable, so the store is opened only on subscription and any failure arrives as an
 * error notification.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using GitHub.Helpers;

namespace GitHub.Services
{
    [Export(typeof(ISystemCertificateInstaller))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SystemCertificateInstaller : ISystemCertificateInstaller
    {
        public IObservable<Unit> InstallCertificateInUserRootStore(X509Certificate2 certificate)
        {
            return InstallCertificate(certificate, StoreName.Root, StoreLocation.CurrentUser);
        }

        static IObservable<Unit> InstallCertificate(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            // The certificate is checked when the method is called, not when the result is
            // subscribed.
            Ensure.ArgumentNotNull(certificate, nameof(certificate));

            return Observable.Defer(() =>
            {
                try
                {
                    var store = new X509Store(storeName, storeLocation);
                    // Read-write access is needed for Add to change the store.
                    store.Open(OpenFlags.ReadWrite);
                    try
                    {
                        store.Add(certificate);
                        return Observable.Return(Unit.Default);
                    }
                    finally
                    {
                        // finally closes the store whether Add succeeds or throws, and a throw
                        // then reaches the outer catch.
                        store.Close();
                    }
                }
                catch (Exception exception)
                {
                    // Failures from creating, opening or adding to the store become an error
                    // notification instead of escaping from Defer's factory.
                    return Observable.Throw<Unit>(exception);
                }
            });
        }
    }
}
