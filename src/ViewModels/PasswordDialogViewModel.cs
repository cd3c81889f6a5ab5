/*
 * Drives a dialog that asks for a password when an operation needs one, saves the entered
 * credentials for the repository's host and reports whether to retry. Username and Password are
 * bound from the view, the password arriving through PasswordChanged from the secure box. Show
 * marks the dialog open and returns an observable that ends after the first OK or Cancel. OK saves
 * the login, flushes the cache and then yields RetryOperation, while Cancel yields
 * CancelOperation.
 */
using System;
using System.Reactive;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Services;
using GitHub.UI;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using GitHub.Cache;

namespace GitHub.ViewModels
{
    public class PasswordDialogViewModel : ReactiveObject, IPasswordDialogViewModel
    {
        private readonly ILoginCache loginCache;
        private bool isShowing;
        private string password;
        private string remote;
        private string username;

        public PasswordDialogViewModel(IServiceProvider serviceProvider)
        {
            Ensure.ArgumentNotNull(serviceProvider, "serviceProvider");
            loginCache = serviceProvider.Get<ILoginCache>();

            // IsNullOrWhiteSpace treats null, empty and whitespace-only text as missing, so a
            // password of only spaces keeps OK disabled.
            var okEnabled = this.WhenAny(
                x => x.Username,
                x => x.Password,
                (x, y) =>
                    !string.IsNullOrWhiteSpace(x.Value)
                     && !string.IsNullOrWhiteSpace(y.Sender.password));

            OkCommand = ReactiveCommand.Create(okEnabled);
            CancelCommand = ReactiveCommand.Create();
        }

        public ReactiveCommand<object> CancelCommand { get; protected set; }
        public ReactiveCommand<object> OkCommand { get; protected set; }

        public string Password
        {
            get { return password; }
            set { this.RaiseAndSetIfChanged(ref password, value); }
        }

        public string Remote
        {
            get { return remote; }
            set { this.RaiseAndSetIfChanged(ref remote, value); }
        }

        public string Username
        {
            get { return username; }
            set { this.RaiseAndSetIfChanged(ref username, value); }
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "args", Justification = "Event handler signature.")]
        public void PasswordChanged(SecurePasswordBox sender, TextChangedEventArgs args)
        {
            Password = sender.Text;
        }

        public bool IsShowing
        {
            get { return isShowing; }
            protected set { this.RaiseAndSetIfChanged(ref isShowing, value); }
        }

        public IObservable<RecoveryOptionResult> Show(PasswordRequiredUserError error)
        {
            IsShowing = true;
            // Remote holds the error's message text for display in the dialog.
            Remote = error.ErrorMessage;

            var hostAddress = error.Repo.HostAddress;

            // An OK press yields RetryOperation only after SaveLogin and then Flush each produce a
            // value. The saved login uses the username and password current at the moment of the
            // press.
            var ok = OkCommand.Select(_ => RecoveryOptionResult.RetryOperation)
                .SelectMany(x => loginCache.SaveLogin(Username, password, hostAddress).Select(_ => x))
                .SelectMany(x => loginCache.Flush().Select(_ => x));

            var cancel = CancelCommand.Select(_ => RecoveryOptionResult.CancelOperation);

            // Take(1) ends the sequence after the first result from either command. Finally clears
            // IsShowing whether the sequence completes, fails or is unsubscribed.
            return ok.Merge(cancel).Take(1).Finally(() => { IsShowing = false; });
        }
    }
}
