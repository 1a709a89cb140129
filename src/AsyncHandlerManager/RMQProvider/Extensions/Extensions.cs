using AsyncHandlerManager.RMQProvider.Implementations;
using AsyncHandlerManager.RMQProvider.Interfaces;
using AsyncHandlerManager.RMQProvider.Options;
using AsyncHandlerManager.RMQProvider.Pools;
using Microsoft.Extensions.DependencyInjection;

namespace AsyncHandlerManager.RMQProvider.Extensions;
public static class Extensions
{
    /// <summary>
    /// Options are built once here, from AddPublisherHost(...).BuildPush() and
    /// AddSubscriberHost(...).BuildSubscribe(). Connections open when the policy and the managers
    /// are first resolved; subscribers stay the host app's own hosted services.
    /// </summary>
    public static IServiceCollection AddRabbitMQProvider(this IServiceCollection services,
        Action<RabbitOptionCollection> options)
    {
        RabbitOptionCollection rabbitOptions = new RabbitOptionCollection();
        options?.Invoke(rabbitOptions);

        services.AddSingleton(rabbitOptions);
        services.AddSingleton<IRabbitConnectionPooledObjectPolicy, RabbitConnectionPooledObjectPolicy>();
        services.AddSingleton<IRabbitPublishManager, RabbitPublishManager>();
        services.AddSingleton<IRabbitSubscribeManager, RabbitSubscribeManager>();

        return services;
    }
}
