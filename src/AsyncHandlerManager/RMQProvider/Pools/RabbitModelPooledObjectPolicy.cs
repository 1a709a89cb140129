/*
 * Pooling policy for RabbitMQ channels that all run over one connection, opened when the policy is
 * built. Microsoft.Extensions.ObjectPool calls Create to open a new channel on that connection and
 * calls Return to decide whether a channel handed back is kept.
 */
using AsyncHandlerManager.RMQProvider.Options;
using Microsoft.Extensions.ObjectPool;
using RabbitMQ.Client;


namespace AsyncHandlerManager.RMQProvider.Pools
{
    public sealed class RabbitModelPooledObjectPolicy : IPooledObjectPolicy<IModel>
    {   
        private readonly IConnection _connection;
        private readonly RabbitHostOption rabbitOption;
        public RabbitModelPooledObjectPolicy(RabbitHostOption rabbitOption)
        {
            this.rabbitOption = rabbitOption;
            _connection = CreateConnection(this.rabbitOption);
        }
        private IConnection CreateConnection(RabbitHostOption rabbitOption)
        {
            var factory = new ConnectionFactory
            {
                HostName = rabbitOption.HostName,
                UserName = rabbitOption.UserName,
                Password = rabbitOption.Password,
                Port = rabbitOption.Port,
                VirtualHost = rabbitOption.VHost
            };
            // The client-provided connection name is "Publisher: " followed by the virtual host,
            // e.g. "Publisher: /" for VHost "/".
            return factory.CreateConnection("Publisher: " + rabbitOption.VHost);
        }
        public IModel Create()
        {
            return _connection.CreateModel();
        }

        public bool Return(IModel obj)
        {
            // Returning true keeps an open channel for reuse; a closed channel is disposed, and
            // false tells the pool to drop it.
            if (obj.IsOpen)
            {
                return true;
            }
            else
            {
                obj?.Dispose();
                return false;
            }
        }
    }
}
