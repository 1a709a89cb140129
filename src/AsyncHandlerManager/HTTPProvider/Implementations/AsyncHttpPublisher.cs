/*
 * Posts a JSON body through a named HttpClient and reads a JSON boolean back as the result,
 * retrying through Polly on any exception. The string overload does the work. The typed overloads
 * serialize with Newtonsoft and pass through to it, and the shortest overload always uses the
 * client named GeneralKey.
 */
using AsyncHandlerManager.HTTPProvider.Abstractions;
using AsyncHandlerManager.HTTPProvider.Interfaces;
using AsyncHandlerManager.HTTPProvider.Options;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Polly;
using System.Text;

namespace AsyncHandlerManager.HTTPProvider.Implementations;
public class AsyncHttpPublisher : IAsyncHttpPublisher
{
    private readonly IServiceScopeFactory serviceScopeFactory;

    public AsyncHttpPublisher(
        IServiceScopeFactory serviceScopeFactory,
        IHttpClientFactory httpClientFactory
        )
    {
        this.serviceScopeFactory = serviceScopeFactory;
    }

    public async Task<bool> Publish(string name, string endpoint, string requestData, int retryCount = 1)
    {
        // RetryAsync(retryCount) allows retryCount extra attempts, so the default of 1 means up to
        // two posts; the exception from the last attempt reaches the caller.
        return await Policy.Handle<Exception>().RetryAsync(retryCount)
            .ExecuteAsync(async () =>
            {
                using (var scope = this.serviceScopeFactory.CreateScope())
                {
                    // The result of this lookup is discarded. First throws when no option has this
                    // name, and that counts as a failed attempt.
                    _ = scope.ServiceProvider.GetService<AsyncHttpPublisherOptionsCollection>()!.Collection.First(
                        c => c.Name == name
                   );

                    // Each attempt uses a fresh scope. The named client's base address comes from
                    // Extensions, so a relative endpoint is resolved against the option's Url.
                    var client = scope.ServiceProvider.GetService<IHttpClientFactory>()?.CreateClient(name);

                    StringContent content = new StringContent(requestData, Encoding.UTF8, "application/json");

                    var response = await client!.PostAsync(endpoint, content);

                    if (response is null)
                    {
                        throw new Exception($"AsyncHttpPublisher.Publish Something wrong with request or response");
                    }

                    using var result = await response?.Content.ReadAsStreamAsync();

                    try
                    {
                        // The HTTP status is not checked: a body of true or false is the result
                        // whatever the status. Any other body is rethrown with its text as the
                        // message, so that attempt is retried.
                        return await System.Text.Json.JsonSerializer.DeserializeAsync<bool>(result);

                    }
                    catch (Exception)
                    {
                        throw new Exception(await response?.Content.ReadAsStringAsync());
                    }
                }
            });
    }

    public async Task<bool> Publish<TData>(string name, string endpoint, TData requestData, int retryCount = 1) where TData : AsyncObject
    {
        return await Publish(
            name,
            endpoint,
            JsonConvert.SerializeObject(requestData),
            retryCount);
    }

    public async Task<bool> Publish<TData>(string endpoint, TData requestData, int retryCount = 1) where TData : AsyncObject
    {
        return await Publish(
            "GeneralKey",
            endpoint,
            JsonConvert.SerializeObject(requestData),
            retryCount);
    }
}
