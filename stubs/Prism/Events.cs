// Replacement of Prism, written from how this app calls it: the event aggregator.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : new();
    }

    public class PubSubEvent<TPayload>
    {
        readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            _subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            foreach (var action in _subscribers.ToArray())
                action(payload);
        }
    }

    /// <summary>
    /// One event object per event type.
    /// </summary>
    internal class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            if (!_events.TryGetValue(typeof(TEvent), out var ev))
                _events[typeof(TEvent)] = ev = new TEvent();
            return (TEvent)ev;
        }
    }
}
