/*
 * Holds the connection settings for one RabbitMQ broker; ApiClientSettingId is the key under which
 * publish hosts are pooled.
 */
namespace AsyncHandlerManager.RMQProvider.Options
{
    public sealed class RabbitHostOption
    {
        public int ApiClientSettingId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string HostName { get; set; }
        public int Port { get; set; }
        public string VHost { get; set; }
        public RabbitHostOption()
        {
        }
    }
}
