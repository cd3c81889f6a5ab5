/*
 * Shows a UserError as a dialog and returns an observable that yields the recovery result of the
 * first option the user picks. Show queues each request under one fixed key in Akavache's
 * KeyedOperationQueue, so dialogs run one after another. ShowDialog sets Model, and the WhenAny
 * chains built in the constructor turn it into Header, HasHeader, Message and IsError. IsShowing
 * goes true while waiting for a choice and back to false after the first result or an error.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using GitHub.Extensions;
using GitHub.Helpers;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.ViewModels
{
    public class DialogViewModel : ReactiveObject, IDialogViewModel
    {
        readonly KeyedOperationQueue koq = new KeyedOperationQueue();
        readonly ObservableAsPropertyHelper<bool> isError;

        bool isShowing;
        UserError model;
        readonly ObservableAsPropertyHelper<bool> hasHeader;
        readonly ObservableAsPropertyHelper<string> header;
        readonly ObservableAsPropertyHelper<string> message;

        public bool HasHeader { get { return hasHeader.Value; } }
        public string Header { get { return header.Value; } }
        public string Message { get { return message.Value; } }

        public DialogViewModel()
        {
            // Null icons are filtered out, so IsError keeps its last value; only Error and
            // Critical icons make it true.
            isError = this.WhenAny(x => x.Model.UserErrorIcon,
                x => x.Value)
                .Where(x => x != null)
                .Cast<StockUserErrorIcon>()
                .Select(x => x == StockUserErrorIcon.Error || x == StockUserErrorIcon.Critical)
                .ToProperty(this, x => x.IsError);

            header = this.WhenAny(x => x.Model.ErrorMessage,
                x => x.Value ?? "")
                .ToProperty(this, x => x.Header);

            // This is derived from Header, not Model, so a null message (turned into "") or a
            // whitespace-only message both give false.
            hasHeader = this.WhenAny(x => x.Header,
                x => !String.IsNullOrWhiteSpace(x.Value))
                .ToProperty(this, x => x.HasHeader);

            message = this.WhenAny(x => x.Model.ErrorCauseOrResolution, 
                x => x.Value)
                .ToProperty(this, x => x.Message);
        }

        public bool IsError { get { return isError.Value; } }

        public UserError Model
        {
            get { return model; }
            set { this.RaiseAndSetIfChanged(ref model, value); }
        }

        public bool IsShowing
        {
            get { return isShowing; }
            protected set { this.RaiseAndSetIfChanged(ref isShowing, value); }
        }

        public virtual IObservable<RecoveryOptionResult> Show(UserError error)
        {
            Ensure.ArgumentNotNull(error, "error");

            return koq.EnqueueObservableOperation("show-user-error", () => ShowDialog(error));
        }

        IObservable<RecoveryOptionResult> ShowDialog(UserError error)
        {
            Model = error;

            // An error with no options gets a single OK command, so the dialog always has a way to
            // close; choosing it yields CancelOperation.
            if (Model.RecoveryOptions.Count == 0)
            {
                var ok = new RecoveryCommandWithIcon("OK", "check", null);
                ok.Subscribe(_ => ok.RecoveryResult = RecoveryOptionResult.CancelOperation);
                Model.RecoveryOptions.Add(ok);
            }

            IsShowing = true;

            // Each command's executions become its RecoveryResult. A command whose RecoveryResult
            // is null emits nothing and leaves the dialog open. Take(1) ends the sequence at the
            // first result.
            return Model.RecoveryOptions.Select(cmd => cmd.SelectMany(_ => cmd.RecoveryResult != null ? Observable.Return(cmd.RecoveryResult.Value) : Observable.Empty<RecoveryOptionResult>()))
                .Merge()
                .Take(1)
                .Catch((Exception ex) => {
                    // An error from any command hides the dialog and completes with no result,
                    // rather than passing the error on.
                    IsShowing = false;
                    return Observable.Empty<RecoveryOptionResult>();
                })
                .Do(_ => IsShowing = false)
                .PublishAsync();
        }
    }
}
