/*
 * Dialog for untrusted-certificate errors. Show takes the error and returns an observable recovery
 * option. Boolean flags choose which explanation to display, and commands install the certificate,
 * cancel or contact support.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    public interface ICertificateErrorDialogViewModel
    {
        ReactiveCommand<Unit> InstallCertificate { get; }
        ReactiveCommand<Unit> Cancel { get; }
        ReactiveCommand<Unit> ContactGitHubSupport { get; }

        bool CertificateInstallationIsAllowed { get; }
        bool IsShowing { get; set; }

        IObservable<RecoveryOptionResult> Show(GitHub.Extensions.CertificateNotTrustedUserError error);

        bool ShowCertificateAuthority { get; }
        bool ShowCertificateDateNotValid { get; }
        /// <summary>
        /// Start and end dates bound the certificate's validity period.
        /// </summary>
        DateTime CertificateStartDate { get; }
        DateTime CertificateEndDate { get; }
        bool ShowGenericError { get; }
        bool ShowSelfSigned { get; }
        string GenericErrorMessage { get; }
        string CertificateSubjectNames { get; }
    }
}
