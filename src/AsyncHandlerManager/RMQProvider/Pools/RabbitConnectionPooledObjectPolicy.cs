/*
 * Builds one channel policy per publish host, keyed by ApiClientSettingId; subscribe hosts are not
 * read here.
 */
using AsyncHandlerManager.RMQProvider.Interfaces;
using AsyncHandlerManager.RMQProvider.Options;
using System.Collections.Generic;

namespace AsyncHandlerManager.RMQProvider.Pools
{
    public sealed class RabbitConnectionPooledObjectPolicy : IRabbitConnectionPooledObjectPolicy
    {
        public Dictionary<int,RabbitModelPooledObjectPolicy> ClientChannelPool { get; private set; }
        public RabbitOptionCollection Option { get; private set; }
        public RabbitConnectionPooledObjectPolicy(RabbitOptionCollection option)
        {
            Option = option;
            Initialize(Option);
        }
        public void Initialize(RabbitOptionCollection options)
        {
            ClientChannelPool = new Dictionary<int,RabbitModelPooledObjectPolicy>();
            options.rabbitPublishOptions.ForEach((item) =>
            {
                // Each policy opens its broker connection in its constructor, so building this
                // object connects to every publish host. Two hosts with the same
                // ApiClientSettingId make Dictionary.Add throw ArgumentException.
                ClientChannelPool.Add(item.ApiClientSettingId,new RabbitModelPooledObjectPolicy(item));
            });
        }
    }
}
