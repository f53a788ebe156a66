/*
 * Topic-based publish/subscribe: handlers subscribed to a topic receive the published args as
 * object.
 */
using System;

namespace GarmeVan.Core.Contracts
{
    public interface IEventHub
    {
        void Subscribe(string topic, Action<object> handler);

        void Publish(string topic, object args);
    }
}
