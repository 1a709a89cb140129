using AsyncHandlerManager.HTTPProvider.Abstractions;

namespace AsyncHandlerManager.RMQProvider.Interfaces
{
    /// <summary>
    /// Manage queues or messages for Publisher
    /// </summary>
    public interface IRabbitPublishManager
    {
        /// <summary>
        /// Returns nothing, unlike IAsyncHttpPublisher, so callers get no success flag.
        /// </summary>
        void Publish<T>(T message, int appClientId, string name) where T : AsyncObject;
    }
}
