// Stand-in for ReactiveUI's API as the program calls it: the 4.x-era user error system (UserError,
// its handler chain, recovery commands and results) in the ReactiveUI.Xaml namespace where the
// callers' usings reach it. Handlers run newest first; the first non-null answer wins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ReactiveUI.Xaml
{
    public enum RecoveryOptionResult
    {
        CancelOperation,
        RetryOperation,
        FailOperation,
    }

    public enum StockUserErrorIcon
    {
        Critical,
        Error,
        Question,
        Warning,
    }

    public interface IRecoveryCommand : IReactiveCommand<object>
    {
        bool IsDefault { get; }
        bool IsCancel { get; }
        RecoveryOptionResult? RecoveryResult { get; }
    }

    public class RecoveryCommand : ReactiveCommand<object>, IRecoveryCommand
    {
        readonly Func<object, RecoveryOptionResult> handler;

        /// <summary>
        /// The commandName argument is ignored, and there is no CommandName property. ReactiveUI's
        /// RecoveryCommand keeps the name as CommandName.
        /// </summary>
        public RecoveryCommand(string commandName, Func<object, RecoveryOptionResult> handler = null)
            : base(null, null, System.Reactive.Concurrency.Scheduler.Immediate)
        {
            this.handler = handler;
        }

        public bool IsDefault { get; set; }
        public bool IsCancel { get; set; }
        public RecoveryOptionResult? RecoveryResult { get; set; }

        // The result is decided before subscribers of the command see the execution, so they can
        // read RecoveryResult.
        protected override IObservable<object> ExecuteCore(object parameter)
        {
            if (handler != null)
                RecoveryResult = handler(parameter);
            return Observable.Return(parameter);
        }
    }

    public class UserError : ReactiveObject
    {
        static readonly object gate = new object();
        static readonly List<Func<UserError, IObservable<RecoveryOptionResult>>> handlers = new List<Func<UserError, IObservable<RecoveryOptionResult>>>();

        string errorMessage;
        string errorCauseOrResolution;
        object userErrorIcon;
        Exception innerException;

        public UserError(
            string errorMessage,
            string errorCauseOrResolution = null,
            IEnumerable<IRecoveryCommand> recoveryOptions = null,
            Dictionary<string, object> contextInfo = null,
            Exception innerException = null)
        {
            // The contextInfo argument is ignored, and there is no ContextInfo property.
            // ReactiveUI's UserError stores the dictionary, or a new empty one when none is given,
            // as ContextInfo.
            RecoveryOptions = new ReactiveCollection<IRecoveryCommand>(recoveryOptions ?? Enumerable.Empty<IRecoveryCommand>());
            ErrorMessage = errorMessage;
            ErrorCauseOrResolution = errorCauseOrResolution;
            InnerException = innerException;
            UserErrorIcon = StockUserErrorIcon.Warning;
        }

        public ReactiveCollection<IRecoveryCommand> RecoveryOptions { get; private set; }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { this.RaiseAndSetIfChanged(ref errorMessage, value); }
        }

        public string ErrorCauseOrResolution
        {
            get { return errorCauseOrResolution; }
            set { this.RaiseAndSetIfChanged(ref errorCauseOrResolution, value); }
        }

        // A StockUserErrorIcon, or null for none.
        public object UserErrorIcon
        {
            get { return userErrorIcon; }
            set { this.RaiseAndSetIfChanged(ref userErrorIcon, value); }
        }

        public Exception InnerException
        {
            get { return innerException; }
            set { this.RaiseAndSetIfChanged(ref innerException, value); }
        }

        public static IObservable<RecoveryOptionResult> Throw(string errorMessage, Exception innerException = null)
        {
            return Throw(new UserError(errorMessage, innerException: innerException));
        }

        public static IObservable<RecoveryOptionResult> Throw(UserError error)
        {
            Func<UserError, IObservable<RecoveryOptionResult>>[] current;
            lock (gate)
                current = handlers.ToArray();

            for (int i = current.Length - 1; i >= 0; i--)
            {
                var answer = current[i](error);
                if (answer == null)
                    continue;

                // The answer is subscribed now, so the handler's work starts even if the caller
                // never subscribes; late subscribers still get the result.
                var replayed = answer.Replay();
                replayed.Connect();
                return replayed;
            }

            // When no handler answers, the result fails with an InvalidOperationException that
            // carries the error's message and inner exception. ReactiveUI's UserError.Throw fails
            // with an UnhandledUserErrorException instead.
            return Observable.Throw<RecoveryOptionResult>(new InvalidOperationException(error.ErrorMessage, error.InnerException));
        }

        public static IDisposable RegisterHandler(Func<UserError, IObservable<RecoveryOptionResult>> errorHandler)
        {
            lock (gate)
                handlers.Add(errorHandler);

            return Disposable.Create(() =>
            {
                lock (gate)
                    handlers.Remove(errorHandler);
            });
        }

        public static IDisposable RegisterHandler<TException>(Func<TException, IObservable<RecoveryOptionResult>> errorHandler)
            where TException : UserError
        {
            return RegisterHandler(error => error is TException ? errorHandler((TException)error) : null);
        }
    }
}
