// Stand-in for Caliburn.Micro 2.x/3.x IEventAggregator / IHandle<T>: Publish hands the message at once, on
// the calling thread, to every live subscriber's Handle for the message's type, its base types and interfaces.
// Subscribers are held weakly, so subscribing does not keep them alive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Publish(object message);
    }

    public class EventAggregator : IEventAggregator
    {
        readonly List<WeakReference> subscribers = new List<WeakReference>();

        public void Subscribe(object subscriber)
        {
            lock (subscribers)
            {
                if (subscribers.All(x => x.Target != subscriber))
                    subscribers.Add(new WeakReference(subscriber));
            }
        }

        public void Publish(object message)
        {
            object[] targets;
            lock (subscribers)
            {
                subscribers.RemoveAll(x => !x.IsAlive);
                targets = subscribers.Select(x => x.Target).Where(x => x != null).ToArray();
            }

            var messageType = message.GetType();
            foreach (var target in targets)
            {
                var handlers = target.GetType().GetInterfaces()
                    .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IHandle<>)
                        && x.GetGenericArguments()[0].IsAssignableFrom(messageType));
                foreach (var handler in handlers)
                {
                    try
                    {
                        handler.GetMethod("Handle").Invoke(target, new[] { message });
                    }
                    catch (TargetInvocationException ex)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
            }
        }
    }
}
