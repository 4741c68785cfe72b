/*
 * Keeps each EventService subscription an owner makes, together with its handler and optional key,
 * so they can be released together by Dispose or one by one by key or handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Services;

namespace Assets.Scripts.Utility
{
    public class SubscriptionHolder : IDisposable
    {
        #region Data

        private readonly EventService _eventService;

        private readonly List<SubscriptionInfo> _subscriptions = new
            List<SubscriptionInfo>();

        #endregion

        #region Methods

        public SubscriptionHolder(EventService eventService)
        {
            _eventService = eventService;
        }

        public void Subscribe<TArgument>(Func<TArgument, bool> handler, string key = null)
        {
            // Stores the IDisposable returned by EventService.Subscribe beside the handler and
            // key; disposing it is how each removal path releases the subscription.
            _subscriptions.Add(new SubscriptionInfo(key, handler, _eventService.Subscribe<TArgument>(handler, key)));
        }

        /// <summary>
        /// Key match ignores case; subscriptions made without a key are never matched here.
        /// </summary>
        public void Unsubscribe(string key)
        {
            var info = _subscriptions.Where(s => s.Key != null &&
                s.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).ToList();

            info.ForEach(s =>
                {
                    _subscriptions.Remove(s);
                    s.Subscription.Dispose();
                });
        }

        /// <summary>
        /// Without a key, removes keyless entries whose handler equals this one; with a key,
        /// removes every entry with that key, whatever its handler or argument type.
        /// </summary>
        public void Unsubscribe<TArgument>(Func<TArgument, bool> handler, string key = null)
        {
            var info = _subscriptions.Where(s =>
                (s.Handler as Func<TArgument, bool> == handler && key == null && s.Key == null) ||
                (key != null && key.Equals(s.Key, StringComparison.OrdinalIgnoreCase))).ToList();

            info.ForEach(s =>
            {
                _subscriptions.Remove(s);
                s.Subscription.Dispose();
            });
        }

        /// <summary>
        /// Disposes each held subscription; the list itself is not cleared.
        /// </summary>
        public void Dispose()
        {
            _subscriptions.ForEach(s => s.Subscription.Dispose());
        }

        #endregion

        private class SubscriptionInfo
        {
            public readonly string Key;
            public readonly object Handler;
            public readonly IDisposable Subscription;

            public SubscriptionInfo(string key, object handler, IDisposable subscription)
            {
                Key = key;
                Handler = handler;
                Subscription = subscription;
            }
        }
    }
}
