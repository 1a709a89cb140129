/*
 * Publishes a message to RabbitMQ under a named publisher option. It looks up the option by name
 * and a channel pool by client id, then borrows a channel. On that channel it declares the
 * exchange, and the queue and binding when a queue is named, and publishes the message as UTF-8
 * JSON. It can also wait for the broker's confirm. The pools are built once in the constructor,
 * one for each key of the connection policy's ClientChannelPool, and every borrowed channel goes
 * back to its pool.
 */
using AsyncHandlerManager.HTTPProvider.Abstractions;
using AsyncHandlerManager.RMQProvider.EnumHelper;
using AsyncHandlerManager.RMQProvider.Enums;
using AsyncHandlerManager.RMQProvider.Helpers;
using AsyncHandlerManager.RMQProvider.Interfaces;
using Microsoft.Extensions.ObjectPool;
using Newtonsoft.Json;
using RabbitMQ.Client;
using System.Text;

namespace AsyncHandlerManager.RMQProvider.Implementations;
/// <summary>
/// Publishes through one channel pool per publisher host, keyed like ClientChannelPool.
/// </summary>
public class RabbitPublishManager : IRabbitPublishManager
{
    private readonly IRabbitConnectionPooledObjectPolicy connectionPolicy;
    private readonly Dictionary<int, ObjectPool<IModel>> channelPools;

    public RabbitPublishManager(IRabbitConnectionPooledObjectPolicy connectionPolicy)
    {
        this.connectionPolicy = connectionPolicy;
        var poolProvider = new DefaultObjectPoolProvider();
        // The keys of ClientChannelPool are the only appClientId values that Publish can accept.
        channelPools = connectionPolicy.ClientChannelPool.ToDictionary(pool => pool.Key, pool => poolProvider.Create(pool.Value));
    }

    /// <summary>
    /// Declares the option's exchange, and its queue and binding when it names one, then publishes
    /// the message as UTF-8 JSON. With WaitForConfirmsSecond set, a missing confirm throws.
    /// </summary>
    public void Publish<T>(T message, int appClientId, string name) where T : AsyncObject
    {
        // First throws InvalidOperationException when no option has this name; when two options
        // share a name, the earlier one wins.
        var option = connectionPolicy.Option.publisherOptionCollection.publisherOptions.First(o => o.Name == name);
        // An unknown appClientId throws KeyNotFoundException here, before any channel is borrowed.
        var pool = channelPools[appClientId];
        var channel = pool.Get();
        try
        {
            // The declarations repeat on every publish, so their names, flags and arguments must
            // match whatever already exists on the broker under those names.
            channel.ExchangeDeclare(option.Exchange, EnumHelper<ExchangeTypeNames>.GetDisplayValue(option.ExchangeType), option.Durable, option.AutoDelete, option.ExchangeArgs?.ToStringObject());
            if (!string.IsNullOrEmpty(option.Queue))
            {
                channel.QueueDeclare(option.Queue, option.Durable, option.Exclusive, option.AutoDelete, option.QueueArgs?.ToStringObject());
                channel.QueueBind(option.Queue, option.Exchange, option.RouteKey, option.QueueBindArgs?.ToStringObject());
            }

            var properties = channel.CreateBasicProperties();
            properties.Headers = option.PublishHeaders;

            // ConfirmSelect has to come before BasicPublish so that the broker confirms this
            // publish.
            if (option.WaitForConfirmsSecond > 0)
                channel.ConfirmSelect();

            channel.BasicPublish(option.Exchange, option.RouteKey, option.Mandatory, properties, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));

            if (option.WaitForConfirmsSecond > 0)
                channel.WaitForConfirmsOrDie(TimeSpan.FromSeconds(option.WaitForConfirmsSecond));
        }
        finally
        {
            // The channel goes back to the pool even when a declaration, the publish or the
            // confirm wait throws.
            pool.Return(channel);
        }
    }
}
