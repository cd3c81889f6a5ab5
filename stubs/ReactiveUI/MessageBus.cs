// Stand-in for ReactiveUI's API as the program calls it: the message bus. Messages are keyed by their
// type and an optional contract string, and reach listeners on RxApp.MainThreadScheduler.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    /// <summary>
    /// Only Listen and SendMessage are declared; ReactiveUI's IMessageBus also has
    /// RegisterScheduler, ListenIncludeLatest, IsRegistered and RegisterMessageSource, so here a
    /// contract can't be given its own scheduler.
    /// </summary>
    public interface IMessageBus
    {
        IObservable<T> Listen<T>(string contract = null);
        void SendMessage<T>(T message, string contract = null);
    }

    public class MessageBus : IMessageBus
    {
        static IMessageBus current = new MessageBus();

        readonly Dictionary<Tuple<Type, string>, object> subjects = new Dictionary<Tuple<Type, string>, object>();

        public static IMessageBus Current
        {
            get { return current; }
            set { current = value; }
        }

        public IObservable<T> Listen<T>(string contract = null)
        {
            return SubjectFor<T>(Key<T>(contract)).ObserveOn(RxApp.MainThreadScheduler);
        }

        public void SendMessage<T>(T message, string contract = null)
        {
            SubjectFor<T>(Key<T>(contract)).OnNext(message);
        }

        static Tuple<Type, string> Key<T>(string contract)
        {
            return Tuple.Create(typeof(T), contract);
        }

        ISubject<T> SubjectFor<T>(Tuple<Type, string> key)
        {
            lock (subjects)
            {
                object subject;
                if (!subjects.TryGetValue(key, out subject))
                    subjects.Add(key, subject = Subject.Synchronize(new Subject<T>()));
                return (ISubject<T>)subject;
            }
        }
    }
}
