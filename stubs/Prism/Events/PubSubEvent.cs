// Stand-in for Prism.Core (Prism.Events): events whose handlers run on the publisher's thread.
namespace Prism.Events
{
    /// <summary>
    /// Prism's token is IDisposable and can be passed to Unsubscribe; this one has no members, so
    /// only the handler unsubscribes.
    /// </summary>
    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        // Kept with strong references; a handler equal to one already subscribed is not added again.
        private readonly List<(Delegate Handler, SubscriptionToken Token)> _subscriptions = new List<(Delegate, SubscriptionToken)>();

        protected SubscriptionToken InternalSubscribe(Delegate handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            lock (_subscriptions)
            {
                foreach (var subscription in _subscriptions)
                {
                    // Prism adds a second subscription for the same handler instead of returning
                    // the first token.
                    if (subscription.Handler.Equals(handler))
                        return subscription.Token;
                }
                var token = new SubscriptionToken();
                _subscriptions.Add((handler, token));
                return token;
            }
        }

        protected void InternalUnsubscribe(Delegate handler)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Handler.Equals(handler));
        }

        // Handlers are called outside the lock, from a copy taken at publication.
        protected Delegate[] GetHandlers()
        {
            lock (_subscriptions)
                return _subscriptions.Select(s => s.Handler).ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);

        public void Unsubscribe(Action action) => InternalUnsubscribe(action);

        public void Publish()
        {
            foreach (Action handler in GetHandlers())
                handler();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Unsubscribe(Action<TPayload> action) => InternalUnsubscribe(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> handler in GetHandlers())
                handler(payload);
        }
    }
}
