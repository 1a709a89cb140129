/*
 * Registers the HTTP side with dependency injection. AddAsyncReceiver stores receiver options that
 * AsyncReceiver reads back. AddAsyncHttpPublisher builds the publisher options, creates one named
 * HttpClient per option that carries its API key header, and registers AsyncHttpPublisher.
 */
using AsyncHandlerManager.HTTPProvider.Implementations;
using AsyncHandlerManager.HTTPProvider.Interfaces;
using AsyncHandlerManager.HTTPProvider.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace AsyncHandlerManager.HTTPProvider.Extensions;
public static class Extensions
{
    public static IServiceCollection AddAsyncReceiver(this IServiceCollection services
        , Action<AsyncReceiverOptions> optionsBuilder)
    {
        AsyncReceiverOptions options = new();
        optionsBuilder?.Invoke(options);

        // The options object is built once, here, so every scope gets that same instance; each
        // further call adds another registration, and AsyncReceiver checks all of them through
        // GetServices.
        services.AddScoped(x => options);

        return services;
    }

    public static IServiceCollection AddAsyncHttpPublisher(this IServiceCollection services,
        Action<AsyncHttpPublisherOptionsBuilder> options)
    {
        AsyncHttpPublisherOptionsBuilder publisherOptions = new AsyncHttpPublisherOptionsBuilder();
        options?.Invoke(publisherOptions);

        var configs = publisherOptions.Build();

        services.AddScoped(x => configs);

        foreach (var config in configs.Collection)
        {
            services.AddHttpClient(config.Name, client =>
            {
                //eğer endpoint bir uri olarak verildiyse AsyncHttpPublisherOption.baseAddress null olacaktır...
                client.BaseAddress = config.HasAbsUriAddress ? null : new Uri(config.Url);
                // Every request from this named client sends the option's Key in the X-API-KEY
                // header, the same header that AsyncReceiver checks.
                client.DefaultRequestHeaders.Add("X-API-KEY", config.Key);
            });
        }

        // TryAdd keeps the first publisher registration, so repeated calls only add options and
        // clients.
        services.TryAddScoped<IAsyncHttpPublisher, AsyncHttpPublisher>();

        return services;
    }
}
