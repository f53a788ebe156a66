/*
 * Delivers each published object to the handlers subscribed to that topic. They run synchronously
 * on the publisher's thread, in the order they subscribed. Topics match exactly and
 * case-sensitively, and publishing to a topic without subscribers does nothing.
 */
using GarmeVan.Core.Contracts;
using System;
using System.Collections.Generic;

namespace GarmeVan.Core
{
    /// <summary>Handlers per topic for events shared between modules.</summary>
    public class EventHub : IEventHub
    {
        private readonly Dictionary<string, List<Action<object>>> handlers = new Dictionary<string, List<Action<object>>>();

        public void Subscribe(string topic, Action<object> handler)
        {
            lock (handlers)
            {
                if (!handlers.TryGetValue(topic, out var list))
                {
                    handlers[topic] = list = new List<Action<object>>();
                }
                list.Add(handler);
            }
        }

        public void Publish(string topic, object args)
        {
            List<Action<object>> list;
            lock (handlers)
            {
                if (!handlers.TryGetValue(topic, out list))
                {
                    return;
                }
                // The list is copied under the lock and run outside it, so a handler can
                // subscribe, even to the same topic, while it is being called. An exception from
                // one handler stops the ones after it.
                list = new List<Action<object>>(list);
            }
            foreach (var handler in list)
            {
                handler(args);
            }
        }
    }
}
