/*
 * Wraps event registrations in handles that undo themselves. Create registers a callback on an
 * EventHub and returns a handle. That handle's Unsubscribe passes the same event name and callback
 * to Off. ActionSubscription lets any cleanup delegate act as such a handle.
 */
using System;

namespace EventSubscriptions
{
    internal class SubscriptionFactory
    {
        public interface ISubscription
        {
            void Unsubscribe();
        }

        public static ISubscription Create(EventHub obj, string ev, EventCallback fn)
        {
            obj.On(ev, fn);
            return new EventSubscription(obj, ev, fn);
        }

        public class EventSubscription : ISubscription
        {
            EventHub hub;
            string eventName;
            EventCallback callback;

            /// <summary>
            /// Stores exactly what was registered, so Off receives the same name and delegate.
            /// </summary>
            public EventSubscription(EventHub hub, string eventName, EventCallback callback)
            {
                this.hub = hub;
                this.eventName = eventName;
                this.callback = callback;
            }

            public void Unsubscribe()
            {
                hub.Off(eventName, callback);
            }
        }

        public class ActionSubscription : ISubscription
        {
            System.Action action;
            public ActionSubscription(System.Action action)
            {
                this.action = action;
            }

            /// <summary>
            /// Invokes the stored delegate each time it is called.
            /// </summary>
            public void Unsubscribe()
            {
                action();
            }
        }

        /// <summary>
        /// Private, so the class is used only through its static Create and nested types.
        /// </summary>
        private SubscriptionFactory() { }
    }
}
