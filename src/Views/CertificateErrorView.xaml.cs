/*
 * Code-behind for the certificate error dialog, showing a certificate problem and offering to
 * install the certificate or cancel. A view model comes in through DataContext, and on activation
 * the view binds to it. Boolean view-model flags choose which panels show (self-signed,
 * certificate authority, invalid date, generic error) and whether the install button shows. The
 * certificate dates go through FormatDate. The install and cancel buttons run view-model commands.
 * Focus is requested each time the view model reports IsShowing as true.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using GitHub.UI;
using GitHub.ViewModels;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.Views
{
    public partial class CertificateErrorView : IViewFor<ICertificateErrorDialogViewModel>
    {
        public CertificateErrorView()
        {
            InitializeComponent();
            // Any DataContext that is not an ICertificateErrorDialogViewModel sets ViewModel to
            // null through the as cast.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ICertificateErrorDialogViewModel;
            // Each subscription is passed to d so it is disposed when the view deactivates and
            // rebuilt on the next activation.
            this.WhenActivated(d =>
            {
                // The Where filter passes only true values, so focus is tried when the dialog
                // becomes shown but not when it hides.
                d(this.WhenAny(x => x.ViewModel.IsShowing, x => x.Value)
                    .Where(x => x)
                    .SelectMany(_ => this.TryFocus())
                    .Subscribe());
                d(this.OneWayBind(ViewModel, vm => vm.ShowSelfSigned, v => v.selfSignedPanel.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowCertificateAuthority, v => v.certificateAuthorityPanel.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.ShowCertificateDateNotValid, v => v.certificateDateInvalidPanel.Visibility));
                // Both dates use FormatDate rather than the default conversion, so the text
                // follows the user's culture.
                d(this.OneWayBind(ViewModel, vm => vm.CertificateStartDate, v => v.certificateStartDate.Text, FormatDate));
                d(this.OneWayBind(ViewModel, vm => vm.CertificateEndDate, v => v.certificateEndDate.Text, FormatDate));
                d(this.OneWayBind(ViewModel, vm => vm.ShowGenericError, v => v.genericErrorPanel.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.GenericErrorMessage, v => v.genericErrorMessage.Text));
                d(this.OneWayBind(ViewModel, vm => vm.CertificateSubjectNames, v => v.subjectNames.Text));
                // The install button shows only when installation is allowed, but its command
                // binding below is attached either way.
                d(this.OneWayBind(ViewModel, vm => vm.CertificateInstallationIsAllowed, v => v.installCertificateButton.Visibility));
                d(this.BindCommand(ViewModel, x => x.InstallCertificate, x => x.installCertificateButton));
                d(this.BindCommand(ViewModel, x => x.Cancel, x => x.cancelButton));
            });
        }

        /// <summary>
        /// The "g" pattern gives the short date and short time with no seconds, in the current
        /// culture's order and separators.
        /// </summary>
        string FormatDate(DateTime date)
        {
            return date.ToString("g", CultureInfo.CurrentCulture);
        }

        public ICertificateErrorDialogViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ICertificateErrorDialogViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ICertificateErrorDialogViewModel), typeof(CertificateErrorView), new PropertyMetadata(null));

        /// <summary>
        /// The non-generic IViewFor accessor forwards to the typed property, so an object of any
        /// other type stores null.
        /// </summary>
        object IViewFor.ViewModel { get { return ViewModel;  } set { ViewModel = value as ICertificateErrorDialogViewModel; } }
    }
}
