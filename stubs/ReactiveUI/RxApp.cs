// Stand-in for ReactiveUI's API as the program calls it: RxApp's schedulers and default exception
// handler, ScheduledSubject, WaitForDispatcherScheduler, and the logger / MRU cache names that callers
// reach through `using ReactiveUI;` (the work is Splat's). Nothing here touches WPF types: the
// dispatcher scheduler is made by WpfBridge, only outside a unit test runner.
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    public static class RxApp
    {
        static readonly object gate = new object();
        static IScheduler mainThreadScheduler;
        static IScheduler taskpoolScheduler = TaskPoolScheduler.Default;
        static IObserver<Exception> defaultExceptionHandler = System.Reactive.Observer.Create<Exception>(ex =>
            MainThreadScheduler.Schedule(() =>
            {
                throw new Exception(
                    "An OnError occurred on an object (usually a command or ObservableAsPropertyHelper) that would break a binding or command. " +
                    "To prevent this, subscribe to the ThrownExceptions property of that object.", ex);
            }));

        public static IScheduler MainThreadScheduler
        {
            get
            {
                lock (gate)
                {
                    if (mainThreadScheduler == null)
                        mainThreadScheduler = CreateMainThreadScheduler();
                    return mainThreadScheduler;
                }
            }
            set
            {
                lock (gate)
                    mainThreadScheduler = value;
            }
        }

        public static IScheduler DeferredScheduler
        {
            get { return MainThreadScheduler; }
            set { MainThreadScheduler = value; }
        }

        public static IScheduler TaskpoolScheduler
        {
            get { return taskpoolScheduler; }
            set { taskpoolScheduler = value; }
        }

        public static IObserver<Exception> DefaultExceptionHandler
        {
            get { return defaultExceptionHandler; }
            set { defaultExceptionHandler = value; }
        }

        static IScheduler CreateMainThreadScheduler()
        {
            if (Splat.ModeDetector.InUnitTestRunner())
                return CurrentThreadScheduler.Instance;
            return new Xaml.WaitForDispatcherScheduler(() => WpfBridge.CreateDispatcherScheduler());
        }
    }

    public class ScheduledSubject<T> : ISubject<T>
    {
        readonly object gate = new object();
        readonly IScheduler scheduler;
        readonly IObserver<T> defaultObserver;
        readonly ISubject<T> subject;
        IDisposable defaultObserverSubscription = Disposable.Empty;
        int observerCount;

        public ScheduledSubject(IScheduler scheduler, IObserver<T> defaultObserver = null, ISubject<T> defaultSubject = null)
        {
            this.scheduler = scheduler;
            this.defaultObserver = defaultObserver;
            subject = defaultSubject ?? new Subject<T>();

            if (defaultObserver != null)
                defaultObserverSubscription = subject.ObserveOn(scheduler).Subscribe(defaultObserver);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (gate)
            {
                if (++observerCount == 1)
                {
                    defaultObserverSubscription.Dispose();
                    defaultObserverSubscription = Disposable.Empty;
                }
            }

            var subscription = subject.ObserveOn(scheduler).Subscribe(observer);
            return Disposable.Create(() =>
            {
                subscription.Dispose();
                lock (gate)
                {
                    if (--observerCount == 0 && defaultObserver != null)
                        defaultObserverSubscription = subject.ObserveOn(scheduler).Subscribe(defaultObserver);
                }
            });
        }

        public void OnNext(T value)
        {
            subject.OnNext(value);
        }

        public void OnError(Exception error)
        {
            subject.OnError(error);
        }

        public void OnCompleted()
        {
            subject.OnCompleted();
        }
    }

    public interface IEnableLogger : Splat.IEnableLogger
    {
    }

    public class MemoizingMRUCache<TParam, TVal>
    {
        readonly Splat.MemoizingMRUCache<TParam, TVal> cache;

        public MemoizingMRUCache(Func<TParam, object, TVal> calculationFunc, int maxSize)
        {
            cache = new Splat.MemoizingMRUCache<TParam, TVal>(calculationFunc, maxSize);
        }

        public TVal Get(TParam key)
        {
            // Unlike ReactiveUI's MemoizingMRUCache, which is not thread-safe and leaves locking
            // to its callers, this stub locks the wrapped Splat cache on every Get.
            lock (cache)
                return cache.Get(key);
        }
    }
}

namespace ReactiveUI.Xaml
{
    public class WaitForDispatcherScheduler : IScheduler
    {
        readonly Func<IScheduler> _schedulerFactory;
        IScheduler _innerScheduler;
        bool _unavailable;

        public WaitForDispatcherScheduler(Func<IScheduler> schedulerFactory)
        {
            _schedulerFactory = schedulerFactory;
            AttemptToCreateScheduler();
        }

        public DateTimeOffset Now
        {
            get { return AttemptToCreateScheduler().Now; }
        }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return AttemptToCreateScheduler().Schedule(state, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return AttemptToCreateScheduler().Schedule(state, dueTime, action);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return AttemptToCreateScheduler().Schedule(state, dueTime, action);
        }

        // Until a dispatcher exists, work runs on the calling thread; a missing WPF (as under
        // Mono) stops further attempts.
        IScheduler AttemptToCreateScheduler()
        {
            var inner = _innerScheduler;
            if (inner != null)
                return inner;
            if (_unavailable)
                return CurrentThreadScheduler.Instance;

            try
            {
                _innerScheduler = _schedulerFactory();
                return _innerScheduler ?? CurrentThreadScheduler.Instance;
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is TypeLoadException || ex is MissingMemberException)
            {
                _unavailable = true;
                return CurrentThreadScheduler.Instance;
            }
            catch (InvalidOperationException)
            {
                return CurrentThreadScheduler.Instance;
            }
        }
    }
}
