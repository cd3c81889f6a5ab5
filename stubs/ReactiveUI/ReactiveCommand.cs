// Stand-in for ReactiveUI's API as the program calls it: ReactiveCommand<T> (6.x style: factories,
// ExecuteAsync, CanExecuteObservable, IsExecuting, ThrownExceptions, results as an observable), the
// non-generic ReactiveCommand that doubles as the 4.x command and as the factory class, and
// InvokeCommand.
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ReactiveUI
{
    public interface IReactiveCommand : ICommand, IDisposable
    {
        IObservable<bool> CanExecuteObservable { get; }
        IObservable<bool> IsExecuting { get; }
        IObservable<Exception> ThrownExceptions { get; }
    }

    public interface IReactiveCommand<T> : IReactiveCommand, IObservable<T>
    {
        IObservable<T> ExecuteAsync(object parameter = null);
    }

    public class ReactiveCommand<T> : IReactiveCommand<T>
    {
        readonly object gate = new object();
        readonly Func<object, IObservable<T>> executeAsync;
        readonly IScheduler scheduler;
        readonly Subject<T> results = new Subject<T>();
        readonly ScheduledSubject<Exception> exceptions;
        readonly BehaviorSubject<bool> isExecuting = new BehaviorSubject<bool>(false);
        readonly BehaviorSubject<bool> canExecute = new BehaviorSubject<bool>(false);
        readonly IDisposable canExecuteSubscription;
        int inflight;
        volatile bool canExecuteLatest;

        public ReactiveCommand(IObservable<bool> canExecute, Func<object, IObservable<T>> executeAsync, IScheduler scheduler = null)
        {
            this.executeAsync = executeAsync;
            this.scheduler = scheduler ?? RxApp.MainThreadScheduler;
            exceptions = new ScheduledSubject<Exception>(CurrentThreadScheduler.Instance, RxApp.DefaultExceptionHandler);

            canExecuteSubscription = (canExecute ?? Observable.Return(true))
                .Catch<bool, Exception>(ex =>
                {
                    exceptions.OnNext(ex);
                    return Observable.Return(false);
                })
                .CombineLatest(isExecuting, (can, busy) => can && !busy)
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
            get { return isExecuting.DistinctUntilChanged(); }
        }

        public IObservable<Exception> ThrownExceptions
        {
            get { return exceptions; }
        }

        public virtual bool CanExecute(object parameter)
        {
            return canExecuteLatest;
        }

        public void Execute(object parameter)
        {
            ExecuteAsync(parameter).Catch(Observable.Empty<T>()).Subscribe();
        }

        // Runs the command once per subscription. Results go to the command's own subscribers and
        // to this subscriber, on the command's scheduler; a failure also goes to ThrownExceptions.
        public IObservable<T> ExecuteAsync(object parameter = null)
        {
            // In this stub, each subscription to the returned observable starts its own run.
            // ReactiveUI 6 shares one run among the current subscribers through
            // Publish().RefCount().
            return Observable.Create<T>(observer =>
            {
                SetExecuting(1);
                int finished = 0;
                Action done = () =>
                {
                    if (Interlocked.Exchange(ref finished, 1) == 0)
                        SetExecuting(-1);
                };

                IObservable<T> work;
                try
                {
                    work = ExecuteCore(parameter) ?? Observable.Empty<T>();
                }
                catch (Exception ex)
                {
                    work = Observable.Throw<T>(ex);
                }

                var subscription = work.ObserveOn(scheduler).Subscribe(
                    x =>
                    {
                        results.OnNext(x);
                        observer.OnNext(x);
                    },
                    ex =>
                    {
                        done();
                        exceptions.OnNext(ex);
                        observer.OnError(ex);
                    },
                    () =>
                    {
                        done();
                        observer.OnCompleted();
                    });

                return Disposable.Create(() =>
                {
                    subscription.Dispose();
                    done();
                });
            });
        }

        protected virtual IObservable<T> ExecuteCore(object parameter)
        {
            return executeAsync(parameter);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return results.Subscribe(observer);
        }

        public void Dispose()
        {
            canExecuteSubscription.Dispose();
        }

        void SetExecuting(int delta)
        {
            lock (gate)
            {
                inflight += delta;
                if ((delta > 0 && inflight == 1) || (delta < 0 && inflight == 0))
                    isExecuting.OnNext(inflight > 0);
            }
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

    public class ReactiveCommand : ReactiveCommand<object>
    {
        readonly Func<object, bool> canExecuteFunc;

        public ReactiveCommand(IObservable<bool> canExecute = null, IScheduler scheduler = null)
            : base(canExecute, Observable.Return, scheduler)
        {
        }

        ReactiveCommand(Func<object, bool> canExecuteFunc)
            : base(null, Observable.Return, null)
        {
            this.canExecuteFunc = canExecuteFunc;
        }

        /// <summary>
        /// CanExecute calls canExecuteFunc directly here, but CanExecuteObservable and
        /// CanExecuteChanged never follow its results in this stub. ReactiveUI 4.x pushes each
        /// result of the function into its can-execute observable.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return canExecuteFunc != null ? canExecuteFunc(parameter) : base.CanExecute(parameter);
        }

        public static ReactiveCommand<object> Create(IObservable<bool> canExecute = null, IScheduler scheduler = null)
        {
            return new ReactiveCommand<object>(canExecute, Observable.Return, scheduler);
        }

        public static ReactiveCommand Create(Func<object, bool> canExecute, Action<object> executed)
        {
            var command = new ReactiveCommand(canExecute);
            if (executed != null)
                command.Subscribe(executed);
            return command;
        }

        public static ReactiveCommand<T> CreateAsyncObservable<T>(Func<object, IObservable<T>> executeAsync, IScheduler scheduler = null)
        {
            return new ReactiveCommand<T>(null, executeAsync, scheduler);
        }

        public static ReactiveCommand<T> CreateAsyncObservable<T>(IObservable<bool> canExecute, Func<object, IObservable<T>> executeAsync, IScheduler scheduler = null)
        {
            return new ReactiveCommand<T>(canExecute, executeAsync, scheduler);
        }

        public static ReactiveCommand<T> CreateAsyncTask<T>(Func<object, Task<T>> executeAsync, IScheduler scheduler = null)
        {
            return new ReactiveCommand<T>(null, x => Observable.Defer(() => executeAsync(x).ToObservable()), scheduler);
        }

        public static ReactiveCommand<Unit> CreateAsyncTask(Func<object, Task> executeAsync, IScheduler scheduler = null)
        {
            return new ReactiveCommand<Unit>(null, x => Observable.Defer(() => executeAsync(x).ToObservable()), scheduler);
        }
    }

    public static class ReactiveCommandMixins
    {
        // Each value runs the command that the property chain points to at that moment, if it can
        // execute with that value.
        public static IDisposable InvokeCommand<T, TTarget>(this IObservable<T> This, TTarget target, Expression<Func<TTarget, ICommand>> commandProperty)
        {
            var members = PropertyChain.GetMembers(commandProperty);
            return This.Subscribe(x =>
            {
                object value;
                if (!PropertyChain.TryGetValue(target, members, members.Length, out value))
                    return;
                var command = value as ICommand;
                if (command != null && command.CanExecute(x))
                    command.Execute(x);
            });
        }

        public static IDisposable InvokeCommand<T, TTarget>(this TTarget target, IObservable<T> This, Expression<Func<TTarget, ICommand>> commandProperty)
        {
            return This.InvokeCommand(target, commandProperty);
        }
    }
}
