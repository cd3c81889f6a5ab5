/*
 * Backs a dialog that explains why a server certificate was not trusted and lets the user install
 * it, cancel, or contact support. Show stores the error as the private Model, marks the dialog
 * visible and returns an observable that waits for the first result pushed into resultSubject,
 * then hides the dialog. Every display property is derived reactively from Model, mostly through
 * the computed Reason. Each of the three commands ends by pushing a RecoveryOptionResult into
 * resultSubject, which is what completes the observable returned by Show.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Security;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using GitHub.Extensions;
using GitHub.Helpers;
using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;



namespace GitHub.ViewModels
{
    /// <summary>
    /// NonShared gives each MEF import its own instance, so each dialog has its own result subject
    /// and state.
    /// </summary>
    [Export(typeof(ICertificateErrorDialogViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CertificateErrorDialogViewModel : ReactiveObject, ICertificateErrorDialogViewModel, IDisposable
    {
        /// <summary>
        /// Hot channel from the commands to Show; a result pushed while no Show subscription is
        /// active is dropped.
        /// </summary>
        readonly Subject<RecoveryOptionResult> resultSubject = new Subject<RecoveryOptionResult>();
        /// <summary>
        /// Kept lazy so the installers are only resolved once InstallCertificate actually runs.
        /// </summary>
        readonly Lazy<ISystemCertificateInstaller> lazySystemCertificateInstaller;
        readonly Lazy<IMsysGitCertificateInstaller> lazyMsysGitCertificateInstaller;

        /// <summary>
        /// Set to true when Show is subscribed and back to false once the first result arrives.
        /// </summary>
        bool isShowing;
        public bool IsShowing {
            get { return isShowing; }
            set { this.RaiseAndSetIfChanged(ref isShowing, value); }
        }

        CertificateNotTrustedUserError model;
        /// <summary>
        /// Every derived property below recomputes through WhenAny whenever this changes.
        /// </summary>
        CertificateNotTrustedUserError Model
        {
            get { return model; }
            set { this.RaiseAndSetIfChanged(ref model, value); }
        }

        // Commands
        public ReactiveCommand<Unit> Cancel { get; private set; }
        public ReactiveCommand<Unit> InstallCertificate { get; private set; }
        public ReactiveCommand<Unit> ContactGitHubSupport { get; private set; }

        // Error properties for display
        readonly ObservableAsPropertyHelper<bool> certificateInstallationIsAllowed;
        /// <summary>
        /// Mirrors ShowSelfSigned: installation is offered only when Reason is SelfSigned.
        /// </summary>
        public bool CertificateInstallationIsAllowed {
            get {
                return certificateInstallationIsAllowed.Value;
            }
        }

        readonly ObservableAsPropertyHelper<bool> showSelfSigned;
        public bool ShowSelfSigned {
            get {
                return showSelfSigned.Value;
            }
        }

        readonly ObservableAsPropertyHelper<bool> showCertificateAuthority;
        public bool ShowCertificateAuthority {
            get {
                return showCertificateAuthority.Value;
            }
        }

        readonly ObservableAsPropertyHelper<bool> showCertificateDateNotValid;
        public bool ShowCertificateDateNotValid {
            get {
                return showCertificateDateNotValid.Value;
            }
        }

        readonly ObservableAsPropertyHelper<DateTime> certificateStartDate;
        public DateTime CertificateStartDate {
            get {
                return certificateStartDate.Value;
            }
        }

        readonly ObservableAsPropertyHelper<DateTime> certificateEndDate;
        public DateTime CertificateEndDate {
            get {
                return certificateEndDate.Value;
            }
        }

        readonly ObservableAsPropertyHelper<bool> showGenericError;
        public bool ShowGenericError {
            get {
                return showGenericError.Value;
            }
        }

        readonly ObservableAsPropertyHelper<string> genericErrorMessage;
        public string GenericErrorMessage {
            get {
                return genericErrorMessage.Value;
            }
        }

        readonly ObservableAsPropertyHelper<string> certificateSubjectNames;
        public string CertificateSubjectNames {
            get {
                return certificateSubjectNames.Value;
            }
        }

        /// <summary>
        /// Undefined is the value while there is no model or no certificate.
        /// </summary>
        enum NotTrustedType
        {
            Undefined,
            SelfSigned,
            CertificateAuthority,
            DateNotValid,
            GenericError,
        }

        readonly ObservableAsPropertyHelper<NotTrustedType> reason;
        NotTrustedType Reason {
            get {
                return reason.Value;
            }
        }



        [ImportingConstructor]
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        public CertificateErrorDialogViewModel(Lazy<IBrowser> browser, Lazy<ISystemCertificateInstaller> systemCertificateInstaller, Lazy<IMsysGitCertificateInstaller> msysGitCertificateInstaller)
        {
            Ensure.ArgumentNotNull(browser, "browser");
            Ensure.ArgumentNotNull(systemCertificateInstaller, "systemCertificateInstaller");
            Ensure.ArgumentNotNull(msysGitCertificateInstaller, "msysGitCertificateInstaller");

            lazySystemCertificateInstaller = systemCertificateInstaller;
            lazyMsysGitCertificateInstaller = msysGitCertificateInstaller;

            // The command itself only emits Unit; the Retry or Cancel outcome reaches Show through
            // the Do in InstallCertificateImpl.
            InstallCertificate = ReactiveCommand.CreateAsyncObservable(_ => InstallCertificateImpl().SelectUnit());
            Cancel = ReactiveCommand.CreateAsyncObservable(_ => {
                // Pushing Cancel completes the pending Show observable and so closes the dialog.
                resultSubject.OnNext(RecoveryOptionResult.CancelOperation);
                return Observable.Return(Unit.Default);
            });
            ContactGitHubSupport = ReactiveCommand.CreateAsyncObservable(_ => {
                // Opening the support page also cancels, so the dialog closes and the failed
                // operation is not retried.
                browser.Value.OpenContactSupportUrl();
                resultSubject.OnNext(RecoveryOptionResult.CancelOperation);
                return Observable.Return(Unit.Default);
            });

            // A null model or a model without a certificate maps to Undefined, which also serves
            // as the initial value before Show runs.
            reason = this.WhenAny(x => x.Model, x => x.Value)
                .Select(x => (x == null || x.Certificate == null) ? NotTrustedType.Undefined : GetNotTrustedReason(x.Certificate, x.Errors))
                .ToProperty(this, x => x.Reason, NotTrustedType.Undefined);

            certificateInstallationIsAllowed = this.WhenAny(x => x.Reason, x => x.Value == NotTrustedType.SelfSigned)
                .ToProperty(this, x => x.CertificateInstallationIsAllowed, false);

            showSelfSigned = this.WhenAny(x => x.Reason, x => x.Value == NotTrustedType.SelfSigned)
                .ToProperty(this, x => x.ShowSelfSigned, false);
            showCertificateAuthority = this.WhenAny(x => x.Reason, x => x.Value == NotTrustedType.CertificateAuthority)
                .ToProperty(this, x => x.ShowCertificateAuthority, false);
            showCertificateDateNotValid = this.WhenAny(x => x.Reason, x => x.Value == NotTrustedType.DateNotValid)
                .ToProperty(this, x => x.ShowCertificateDateNotValid, false);

            // Without a certificate the dates fall back to DateTime.MinValue and DateTime.MaxValue
            // instead of throwing.
            certificateStartDate = this.WhenAny(x => x.Model, x => x.Value)
                .Select(x => (x == null || x.Certificate == null) ? DateTime.MinValue : x.Certificate.NotBefore)
                .ToProperty(this, x => x.CertificateStartDate);

            certificateEndDate = this.WhenAny(x => x.Model, x => x.Value)
                .Select(x => (x == null || x.Certificate == null) ? DateTime.MaxValue : x.Certificate.NotAfter)
                .ToProperty(this, x => x.CertificateEndDate);

            showGenericError = this.WhenAny(x => x.Reason, x => x.Value == NotTrustedType.GenericError)
                .ToProperty(this, x => x.ShowGenericError, false);

            // SslPolicyErrors is a flags enum, so a combined value such as name mismatch plus
            // chain errors is rendered as both names separated by a comma.
            genericErrorMessage = this.WhenAny(x => x.Model, x => x.Value)
                .Select(x => (x == null ? "Unknown error" : x.Errors.ToString()))
                .ToProperty(this, x => x.GenericErrorMessage);

            // Null when there is no certificate; otherwise the unique common names joined as "a,
            // b".
            certificateSubjectNames = this.WhenAny(x => x.Model, x => x.Value)
                .Select(x => ((x != null && x.Certificate != null) ? string.Join(", ", x.Certificate.GetUniqueSubjectCommonNames()) : null))
                .ToProperty(this, x => x.CertificateSubjectNames);
        }

        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Order matters. A CA certificate whose only error is RemoteCertificateChainErrors yields
        /// CertificateAuthority. Otherwise, a certificate outside its validity window yields
        /// DateNotValid. A valid one whose only error is the chain yields SelfSigned. Anything else
        /// is GenericError, including chain errors combined with a name mismatch, because the
        /// comparison is for equality rather than a flag test.
        /// </summary>
        static NotTrustedType GetNotTrustedReason(X509Certificate2 cert, SslPolicyErrors errors)
        {
            if (cert.IsSigningCertificateAuthority() &&
                errors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                return NotTrustedType.CertificateAuthority;
            }
            else
            {
                // The date check runs before the self-signed check, so an expired self-signed
                // certificate reports DateNotValid and installation is not offered.
                var now = DateTime.Now;
                if (now < cert.NotBefore ||
                    now > cert.NotAfter)
                {
                    return NotTrustedType.DateNotValid;
                }
                else if (errors == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    return NotTrustedType.SelfSigned;
                }
                else
                {
                    return NotTrustedType.GenericError;
                }
            }
        }

        /// <summary>
        /// Reads the field model directly, so Show must have set it first. Success becomes
        /// RetryOperation, while an exception from the system-store install becomes a logged
        /// CancelOperation. Either value is then published to resultSubject, which completes Show.
        /// </summary>
        IObservable<RecoveryOptionResult> InstallCertificateImpl()
        {
            var installer = lazySystemCertificateInstaller.Value;
            return installer.InstallCertificateInUserRootStore(model.Certificate)
              .ContinueAfter(UpdateMsysGitCertificateStore)
              .Select(_ => RecoveryOptionResult.RetryOperation)
              .Catch<RecoveryOptionResult, Exception>(ex => {
                  log.Warn("Could not install certificate", ex);
                  return Observable.Return(RecoveryOptionResult.CancelOperation);
              })
              // Note that we're *passing a method* with a void return value. NO PARENS FTL.
              .Do(resultSubject.OnNext);
        }

        /// <summary>
        /// Errors from the bundle installs are swallowed here. A failure in this step therefore
        /// still lets the install report RetryOperation.
        /// </summary>
        IObservable<Unit> UpdateMsysGitCertificateStore()
        {
            var msysGitCertInstaller = lazyMsysGitCertificateInstaller.Value;

            // First try to install a system-derived certificate bundle, but fall back to stock if unsuccessful
            return msysGitCertInstaller.InstallSystemDerivedCertificateBundle()
                .Catch<Unit, Exception>(ex => {
                    // The stock bundle is only attempted after the system-derived bundle fails.
                    log.Warn("Could not install system derived certificate authority bundle, falling back to stock", ex);
                    return msysGitCertInstaller.InstallStockCertificateBundle()
                    .Catch<Unit, Exception>(stockEx => {
                        log.Warn("Failed setting system SSL certificate bundle to stock bundle", stockEx);
                        // When both bundle installs fail, the step completes with Unit instead of
                        // propagating the error.
                        return Observable.Return(Unit.Default);
                    });
                });
        }

        // NB: This should be on the UI thread
        public IObservable<RecoveryOptionResult> Show(CertificateNotTrustedUserError error)
        {
            // Defer moves setting Model and IsShowing to subscription time, so calling Show
            // without subscribing changes nothing. FirstOrDefaultAsync takes only the next result,
            // so each Show waits for exactly one command outcome.
            return Observable.Defer(() => {
                Model = error;
                IsShowing = true;
                return resultSubject.FirstOrDefaultAsync()
                          .Do(_ => { IsShowing = false; });
            });
        }

        #region Disposal

        /// <summary>
        /// Guards against disposing the subject twice when Dispose is called repeatedly.
        /// </summary>
        bool disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The subject is disposed only on the explicit path (disposing true); the finalizer path
        /// skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing) {
                resultSubject.Dispose();
            }
            disposed = true;
        }

        #endregion
    }
}
