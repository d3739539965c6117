// Stand-in for Prism 4's Microsoft.Practices.Prism.Events (not served here): the event aggregator and its
// CompositePresentationEvent<TPayload>. Subscribers run synchronously on the publishing thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEvent), out existing))
                {
                    existing = new TEvent();
                    _events.Add(typeof(TEvent), existing);
                }

                return (TEvent)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class SubscriptionToken
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        readonly List<Subscription> _subscriptions = new List<Subscription>();

        // A subscription holds its action, keeping the subscriber alive.
        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            // A null action is accepted here and fails only when the event is published. Prism
            // rejects a null action at Subscribe with an ArgumentNullException.
            var subscription = new Subscription { Token = new SubscriptionToken(), Action = action };
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Token == token);
            }
        }

        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> actions;
            lock (_subscriptions)
            {
                actions = _subscriptions.Select(s => s.Action).ToList();
            }

            foreach (var action in actions)
            {
                action(payload);
            }
        }

        class Subscription
        {
            public SubscriptionToken Token;
            public Action<TPayload> Action;
        }
    }
}
