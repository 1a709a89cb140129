/*
 * Opens one RabbitMQ connection for each subscriber host when constructed. The connections are
 * keyed by ApiClientSettingId and named after the host's virtual host.
 */
using AsyncHandlerManager.RMQProvider.Interfaces;
using AsyncHandlerManager.RMQProvider.Options;
using RabbitMQ.Client;

namespace AsyncHandlerManager.RMQProvider.Implementations;
/// <summary>
/// Opens one connection per subscriber host, keyed by its ApiClientSettingId.
/// </summary>
public class RabbitSubscribeManager : IRabbitSubscribeManager
{
    public Dictionary<int, IConnection> AppClientConnections { get; }

    public RabbitSubscribeManager(RabbitOptionCollection options)
    {
        // Two hosts with the same ApiClientSettingId make ToDictionary throw, and an unreachable
        // host makes construction throw.
        AppClientConnections = options.BuildSubscribe().ToDictionary(host => host.ApiClientSettingId, host => new ConnectionFactory
        {
            HostName = host.HostName,
            UserName = host.UserName,
            Password = host.Password,
            Port = host.Port,
            VirtualHost = host.VHost
        }.CreateConnection("Subscriber: " + host.VHost));
    }
}
