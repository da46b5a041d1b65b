// Stands in for the host program's event broker.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace BrimerelFisher.Xcalibur.Framework.Common
{
    public interface IEventBroker
    {
        void Subscribe<T>(EventHandler<T> handler);

        void Unsubscribe<T>(EventHandler<T> handler);

        void Publish<T>(object sender, T args);
    }

    /// <summary>
    /// In-process: Publish calls every handler subscribed for the type of its arguments.
    /// </summary>
    [Export(typeof(IEventBroker))]
    public class EventBroker : IEventBroker
    {
        private readonly Dictionary<Type, Delegate> _handlers = new Dictionary<Type, Delegate>();

        public void Subscribe<T>(EventHandler<T> handler)
        {
            lock (_handlers)
            {
                _handlers.TryGetValue(typeof(T), out var handlers);
                _handlers[typeof(T)] = Delegate.Combine(handlers, handler);
            }
        }

        public void Unsubscribe<T>(EventHandler<T> handler)
        {
            lock (_handlers)
            {
                if (_handlers.TryGetValue(typeof(T), out var handlers))
                {
                    _handlers[typeof(T)] = Delegate.Remove(handlers, handler);
                }
            }
        }

        public void Publish<T>(object sender, T args)
        {
            Delegate handlers;
            lock (_handlers)
            {
                _handlers.TryGetValue(typeof(T), out handlers);
            }

            (handlers as EventHandler<T>)?.Invoke(sender, args);
        }
    }
}
