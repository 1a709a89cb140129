/*
 * Exposes the RabbitMQ option collection and a map of channel pool policies, one per client, keyed
 * by an int.
 */
using AsyncHandlerManager.RMQProvider.Options;
using AsyncHandlerManager.RMQProvider.Pools;

namespace AsyncHandlerManager.RMQProvider.Interfaces
{
    public interface IRabbitConnectionPooledObjectPolicy
    {
        RabbitOptionCollection Option { get; }
        Dictionary<int, RabbitModelPooledObjectPolicy> ClientChannelPool { get; }
    }
}
