/*
 * Drives a dialog that shows a UserError and completes with the recovery result the user picks.
 * Executing Show with an error sets Error and ErrorMessage, then returns an observable that ends
 * when one of the error's recovery commands yields a result. IsShowing follows Show.IsExecuting,
 * so the dialog is shown exactly while that observable runs. Header and Message are fixed texts
 * set in the constructor, and each import gets its own instance.
 */
using System.ComponentModel.Composition;
using System.Linq;
using ReactiveUI;
using NLog;
using ReactiveUI.Xaml;
using System.Reactive.Linq;
using System;
using System.Globalization;

namespace GitHub.ViewModels
{
    [Export(typeof(IErrorDialogViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ErrorDialogViewModel : ReactiveObject, IErrorDialogViewModel
    {
        readonly ObservableAsPropertyHelper<bool> isShowing;
        string header;
        string message;
        string errorMessage;
        UserError error;

        public ReactiveCommand<RecoveryOptionResult> Show { get; private set; }
        public bool IsShowing { get { return isShowing.Value; } }

        public string Header
        {
            get { return header; }
            private set { this.RaiseAndSetIfChanged(ref header, value); }
        }

        public string Message
        {
            get { return message; }
            private set { this.RaiseAndSetIfChanged(ref message, value); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            private set { this.RaiseAndSetIfChanged(ref errorMessage, value); }
        }

        public UserError Error
        {
            get { return error; }
            private set { this.RaiseAndSetIfChanged(ref error, value); }
        }

        public ErrorDialogViewModel()
        {
            Header = "Unverified SSH Key";
            Message = "The server denied the request with the following error message:";

            // A parameter that is not a UserError fails the execution with
            // InvalidOperationException and leaves the displayed state untouched.
            Show = ReactiveCommand.CreateAsyncObservable(ex =>
            {
                var err = ex as UserError;
                if (err == null)
                {
                    return Observable
                        .Throw<RecoveryOptionResult>(new InvalidOperationException(string.Format(
                            CultureInfo.InvariantCulture, "Expected a UserError but got {0}", ex)));
                }

                // The returned observable merges every recovery command; an execution that has a
                // RecoveryResult emits it, while one without emits nothing, and Take(1) ends at
                // the first result, for example a cancel option's result.
                Error = err;
                // The error is expected to carry an InnerException, whose message is what the
                // dialog shows.
                ErrorMessage = err.InnerException.Message;

                // this will be returned when the view is closed
                return Observable.Merge(Error.RecoveryOptions.Select(cmd => cmd.SelectMany(_ =>
                    cmd.RecoveryResult.HasValue ? Observable.Return(cmd.RecoveryResult.Value) :
                    Observable.Empty<RecoveryOptionResult>()))).Take(1);
            });

            // False until Show first runs, then true for as long as an execution is still pending.
            isShowing = Show.IsExecuting.ToProperty(this, x => x.IsShowing, false);
        }
    }
}
