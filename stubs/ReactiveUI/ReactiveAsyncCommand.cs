// Stand-in for ReactiveUI's API as the program calls it: the 4.x ReactiveAsyncCommand (reached by
// callers through ReactiveUI.Xaml) with RegisterAsyncObservable, and its
// interface in ReactiveUI.Legacy. Executing pushes the parameter to every registered function;
// the command cannot execute while maximumConcurrent runs are in flight.
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Legacy;

namespace ReactiveUI.Legacy
{
    public interface IReactiveAsyncCommand : IReactiveCommand, IObservable<object>
    {
        IObservable<TResult> RegisterAsyncObservable<TResult>(Func<object, IObservable<TResult>> calculationFunc, Action<Exception> onError = null);
    }
}

namespace ReactiveUI.Xaml
{
    public class ReactiveAsyncCommand : IReactiveAsyncCommand
    {
        readonly object gate = new object();
        readonly int maximumConcurrent;
        readonly IScheduler scheduler;
        readonly Subject<object> executed = new Subject<object>();
        readonly BehaviorSubject<int> inflight = new BehaviorSubject<int>(0);
        readonly BehaviorSubject<bool> canExecute = new BehaviorSubject<bool>(false);
        readonly ScheduledSubject<Exception> exceptions;
        readonly IDisposable canExecuteSubscription;
        volatile bool canExecuteLatest;

        public ReactiveAsyncCommand(IObservable<bool> canExecute = null, int maximumConcurrent = 1, IScheduler scheduler = null)
        {
            this.maximumConcurrent = maximumConcurrent;
            this.scheduler = scheduler ?? RxApp.MainThreadScheduler;
            exceptions = new ScheduledSubject<Exception>(CurrentThreadScheduler.Instance, RxApp.DefaultExceptionHandler);

            canExecuteSubscription = (canExecute ?? Observable.Return(true))
                .Catch<bool, Exception>(ex =>
                {
                    exceptions.OnNext(ex);
                    return Observable.Return(false);
                })
                .CombineLatest(inflight, (can, running) => can && running < maximumConcurrent)
                .DistinctUntilChanged()
                .Subscribe(OnCanExecuteChanged);
        }

        public event EventHandler CanExecuteChanged;

        public IObservable<bool> CanExecuteObservable
        {
            get { return canExecute.DistinctUntilChanged(); }
        }

        public IObservable<bool> IsExecuting
        {
            get { return inflight.Select(x => x > 0).DistinctUntilChanged(); }
        }

        public IObservable<Exception> ThrownExceptions
        {
            get { return exceptions; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecuteLatest;
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            executed.OnNext(parameter);
        }

        public IDisposable Subscribe(IObserver<object> observer)
        {
            return executed.Subscribe(observer);
        }

        // Every execution runs the function once; its values come out of the returned observable
        // on the command's scheduler. Failures go to onError when given, else to ThrownExceptions.
        public IObservable<TResult> RegisterAsyncObservable<TResult>(Func<object, IObservable<TResult>> calculationFunc, Action<Exception> onError = null)
        {
            var results = new Subject<TResult>();
            executed.Subscribe(parameter =>
            {
                ChangeInflight(1);
                IObservable<TResult> work;
                try
                {
                    work = calculationFunc(parameter) ?? Observable.Empty<TResult>();
                }
                catch (Exception ex)
                {
                    work = Observable.Throw<TResult>(ex);
                }

                work.ObserveOn(scheduler).Subscribe(
                    results.OnNext,
                    ex =>
                    {
                        ChangeInflight(-1);
                        if (onError != null)
                            onError(ex);
                        else
                            exceptions.OnNext(ex);
                    },
                    () => ChangeInflight(-1));
            });
            return results;
        }

        public void Dispose()
        {
            canExecuteSubscription.Dispose();
        }

        void ChangeInflight(int delta)
        {
            lock (gate)
                inflight.OnNext(inflight.Value + delta);
        }

        void OnCanExecuteChanged(bool value)
        {
            canExecuteLatest = value;
            canExecute.OnNext(value);
            scheduler.Schedule(() =>
            {
                var handler = CanExecuteChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            });
        }
    }
}
