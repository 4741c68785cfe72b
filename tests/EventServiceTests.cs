/*
 * Pins the EventService delivery rules through SubscriptionHolder and direct Subscribe. A message
 * reaches only subscribers of its exact static type. A key selects a separate bus and ignores
 * case, with null as the default bus. A handler returning false stops the handlers after it. The
 * holder can unsubscribe by key, by handler or entirely. Subscribers added or disposed during a
 * delivery are handled as shown in the last two tests.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using Xunit;

namespace Game.Tests
{
    public class BusTests
    {
        public class BaseMsg { }
        public class DerivedMsg : BaseMsg { }

        [Fact]
        public void DeliveryIsByExactStaticType()
        {
            var bus = new EventService();
            var log = new List<string>();
            var holder = new SubscriptionHolder(bus);
            holder.Subscribe<BaseMsg>(m => { log.Add("base"); return true; });
            holder.Subscribe<DerivedMsg>(m => { log.Add("derived"); return true; });
            // The object subscriber never hears either send, since no base type or interface
            // matching applies.
            holder.Subscribe<object>(m => { log.Add("object"); return true; });

            bus.SendMessage(new DerivedMsg());
            // The type argument, not the runtime type, decides delivery. This DerivedMsg reaches
            // only the BaseMsg handler.
            bus.SendMessage<BaseMsg>(new DerivedMsg());
            Assert.Equal(new[] { "derived", "base" }, log);
        }

        [Fact]
        public void KeyIsABusAndNullIsTheDefaultBus()
        {
            var bus = new EventService();
            var log = new List<string>();
            var holder = new SubscriptionHolder(bus);
            holder.Subscribe<BaseMsg>(m => { log.Add("default"); return true; });
            holder.Subscribe<BaseMsg>(m => { log.Add("shop"); return true; }, "Shop");

            bus.SendMessage(new BaseMsg());
            // "shop" reaches the "Shop" subscription: keys ignore case.
            bus.SendMessage(new BaseMsg(), "shop");
            bus.SendMessage(new BaseMsg(), "other");
            // An empty key is not the default bus. Only null is, so this send and the "other" one
            // reach nothing.
            bus.SendMessage(new BaseMsg(), "");
            Assert.Equal(new[] { "default", "shop" }, log);
        }

        [Fact]
        public void FalseConsumesTrueGoesOnAndSubscriptionStays()
        {
            var bus = new EventService();
            var log = new List<string>();
            var holder = new SubscriptionHolder(bus);
            holder.Subscribe<BaseMsg>(m => { log.Add("a"); return true; });
            // Returning false stops delivery, so c never runs. The subscriptions stay, and the
            // second send repeats a, b.
            holder.Subscribe<BaseMsg>(m => { log.Add("b"); return false; });
            holder.Subscribe<BaseMsg>(m => { log.Add("c"); return true; });

            bus.SendMessage(new BaseMsg());
            bus.SendMessage(new BaseMsg());
            Assert.Equal(new[] { "a", "b", "a", "b" }, log);
        }

        private int _calls;
        /// <summary>
        /// A method group, so Unsubscribe&lt;BaseMsg&gt;(count) can find the same handler by
        /// delegate equality.
        /// </summary>
        private bool count(BaseMsg m) { _calls++; return true; }

        [Fact]
        public void HolderUnsubscribesByKeyByHandlerAndAll()
        {
            var bus = new EventService();
            var holder = new SubscriptionHolder(bus);
            holder.Subscribe<BaseMsg>(count);
            holder.Subscribe<BaseMsg>(count, "Menu");
            bus.SendMessage(new BaseMsg());
            bus.SendMessage(new BaseMsg(), "menu");
            Assert.Equal(2, _calls);

            // Removes the "Menu" subscription whatever the case of the key.
            holder.Unsubscribe("MENU");
            bus.SendMessage(new BaseMsg(), "menu");
            Assert.Equal(2, _calls);

            // Removes the default-bus subscription of count.
            holder.Unsubscribe<BaseMsg>(count);
            bus.SendMessage(new BaseMsg());
            Assert.Equal(2, _calls);

            holder.Subscribe<BaseMsg>(count);
            holder.Dispose();
            // A second Dispose does not throw, and the handler subscribed just before is gone.
            holder.Dispose();
            bus.SendMessage(new BaseMsg());
            Assert.Equal(2, _calls);
        }

        [Fact]
        public void HandlerDisposedDuringDeliveryIsNotCalled()
        {
            var bus = new EventService();
            var log = new List<string>();
            IDisposable second = null;
            // The first handler disposes the second during the same delivery. The second is then
            // skipped, and the third still runs.
            bus.Subscribe<BaseMsg>(m => { log.Add("first"); second.Dispose(); return true; });
            second = bus.Subscribe<BaseMsg>(m => { log.Add("second"); return true; });
            bus.Subscribe<BaseMsg>(m => { log.Add("third"); return true; });

            bus.SendMessage(new BaseMsg());
            Assert.Equal(new[] { "first", "third" }, log);
        }

        [Fact]
        public void SubscribeAndSendDuringDelivery()
        {
            var bus = new EventService();
            var log = new List<string>();
            bus.Subscribe<BaseMsg>(m =>
            {
                log.Add("outer");
                // A subscription added during delivery is not called in that delivery. The nested
                // DerivedMsg send is delivered in full before "after" runs.
                bus.Subscribe<BaseMsg>(n => { log.Add("late"); return true; });
                bus.SendMessage(new DerivedMsg());
                return true;
            });
            bus.Subscribe<DerivedMsg>(m => { log.Add("nested"); return true; });
            bus.Subscribe<BaseMsg>(m => { log.Add("after"); return true; });

            bus.SendMessage(new BaseMsg());
            Assert.Equal(new[] { "outer", "nested", "after" }, log);
        }
    }
}
