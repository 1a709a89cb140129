using RabbitMQ.Client;

namespace AsyncHandlerManager.RMQProvider.Interfaces
{
    /// <summary>
    /// This interface for Subscriber consumer
    /// </summary>
    public interface IRabbitSubscribeManager
    {
        /// <summary>
        /// One broker connection per int key; reading a missing key throws.
        /// </summary>
        Dictionary<int, IConnection> AppClientConnections { get; }
    }
}
