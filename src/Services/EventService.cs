using System;
using System.Collections.Generic;

namespace Assets.Scripts.Services
{
    /// <summary>
    /// Synchronous message bus: a message goes, before SendMessage returns, to the handlers
    /// subscribed to the exact type T it is sent as, oldest subscription first.
    /// <para>
    /// The key names a bus. A message reaches only the subscriptions made on its bus; null is the
    /// default bus of every keyless Subscribe and SendMessage. Names match ignoring case, as in
    /// SubscriptionHolder, and "" is a bus of its own (TaggedTouchEventHandlerBehaviour sends an
    /// empty Bus as null).
    /// </para>
    /// <para>
    /// A handler returns true to pass the message on, and false when it has consumed it: the
    /// remaining handlers do not get that message. The subscription stays either way. So handlers
    /// return true for messages that are not theirs and false after acting on their own
    /// (DefenceZoneBehaviour, WeaponZoneBehaviour and SquadController with
    /// CharacterStateFinishedEvent).
    /// </para>
    /// <para>
    /// Handlers may subscribe, unsubscribe and send during a delivery. It goes to the handlers
    /// subscribed when it started, skipping any disposed since; a nested send is delivered in full
    /// first.
    /// </para>
    /// </summary>
    public class EventService
    {
        #region Data

        /// <summary>
        /// Subscriptions by message type. Each array is replaced, never changed, so a delivery
        /// can walk the array it started with.
        /// </summary>
        private readonly Dictionary<Type, Subscription[]> _subscriptions = new
            Dictionary<Type, Subscription[]>();

        #endregion

        #region Methods

        /// <summary>
        /// Disposing the returned handle unsubscribes; disposing it again does nothing.
        /// </summary>
        public IDisposable Subscribe<T>(Func<T, bool> handler, string key = null)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            var subscription = new Subscription(this, typeof(T), key, handler);
            var current = getSubscriptions(typeof(T));
            var updated = new Subscription[current.Length + 1];
            Array.Copy(current, updated, current.Length);
            updated[current.Length] = subscription;
            _subscriptions[typeof(T)] = updated;
            return subscription;
        }

        public void SendMessage<T>(T message, string key = null)
        {
            var subscriptions = getSubscriptions(typeof(T));
            for (var i = 0; i < subscriptions.Length; i++)
            {
                var subscription = subscriptions[i];
                if (subscription.Disposed ||
                    !string.Equals(subscription.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var handler = (Func<T, bool>)subscription.Handler;
                if (!handler(message))
                {
                    return;
                }
            }
        }

        private Subscription[] getSubscriptions(Type type)
        {
            Subscription[] subscriptions;
            return _subscriptions.TryGetValue(type, out subscriptions)
                ? subscriptions
                : Array.Empty<Subscription>();
        }

        private void remove(Subscription subscription)
        {
            var current = getSubscriptions(subscription.Type);
            var index = Array.IndexOf(current, subscription);
            if (index < 0)
            {
                return;
            }

            if (current.Length == 1)
            {
                _subscriptions.Remove(subscription.Type);
                return;
            }

            var updated = new Subscription[current.Length - 1];
            Array.Copy(current, 0, updated, 0, index);
            Array.Copy(current, index + 1, updated, index, current.Length - index - 1);
            _subscriptions[subscription.Type] = updated;
        }

        #endregion

        private class Subscription : IDisposable
        {
            public readonly Type Type;
            public readonly string Key;
            public readonly Delegate Handler;
            public bool Disposed;

            private readonly EventService _owner;

            public Subscription(EventService owner, Type type, string key, Delegate handler)
            {
                _owner = owner;
                Type = type;
                Key = key;
                Handler = handler;
            }

            public void Dispose()
            {
                if (Disposed)
                {
                    return;
                }
                Disposed = true;
                _owner.remove(this);
            }
        }
    }
}
