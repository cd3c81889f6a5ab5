using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI.Xaml;

namespace GitHub.UI
{
    /// <summary>
    /// Shows, in place, the user errors of one type that are thrown while the view is active
    /// (message, then cause or resolution on the next line), instead of a dialog.
    /// </summary>
    public class UserErrorMessages : TextBlock
    {
        public UserErrorMessages()
        {
            TextWrapping = TextWrapping.Wrap;
            Foreground = GitHubBrushes.GitHubErrorBrush;
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles every TUserError thrown until the result is disposed: the error is shown here
        /// and answered with CancelOperation. The shown error is cleared each time
        /// clearWhenChanged yields true.
        /// </summary>
        public IDisposable RegisterHandler<TUserError>(IObservable<bool> clearWhenChanged)
            where TUserError : UserError
        {
            var registration = UserError.RegisterHandler<TUserError>(userError =>
            {
                var cause = userError.ErrorCauseOrResolution;
                var message = string.IsNullOrEmpty(cause) ? userError.ErrorMessage : userError.ErrorMessage + Environment.NewLine + cause;
                OnDispatcher(() => ShowMessage(message));
                return Observable.Return(RecoveryOptionResult.CancelOperation);
            });
            var clearing = clearWhenChanged
                .Where(clear => clear)
                .Subscribe(_ => OnDispatcher(() => ShowMessage(null)));
            return new CompositeDisposable(registration, clearing);
        }

        void ShowMessage(string text)
        {
            Text = text;
            Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        void OnDispatcher(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.BeginInvoke(action);
        }
    }
}
