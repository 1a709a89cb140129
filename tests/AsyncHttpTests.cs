/*
 * Tests the async HTTP publisher against a local server, then the receiver guard on a controller
 * action. The publisher test records the key and body of each request to check which configured
 * key goes with each call. It also checks that a reply that won't parse is retried and then
 * thrown. The guard test posts with different X-API-KEY values and checks the status codes it gets
 * back.
 */
using AsyncHandlerManager.HTTPProvider.Abstractions;
using AsyncHandlerManager.HTTPProvider.Extensions;
using AsyncHandlerManager.HTTPProvider.Implementations;
using AsyncHandlerManager.HTTPProvider.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using System.Net;

namespace Tests;

/// <summary>
/// The guarded action returns "ran" only when the guard admits the request.
/// </summary>
public class GuardedController : ControllerBase
{
    [HttpPost("orders")]
    [AsyncReceiver("orders")]
    public string Receive() => "ran";
}

public class AsyncHttpTests
{
    [Fact]
    public async Task Publish_posts_json_with_the_option_key_and_returns_the_reply()
    {
        var received = new ConcurrentQueue<(string Key, string Body)>();
        var badCalls = 0;
        // The server answers "true" on every path except /bad, which answers "not json" and counts
        // its calls.
        await using var app = await LocalServer.StartAsync(app => app.Run(async context =>
        {
            received.Enqueue((context.Request.Headers["X-API-KEY"], await new StreamReader(context.Request.Body).ReadToEndAsync()));
            if (context.Request.Path == "/bad")
                Interlocked.Increment(ref badCalls);
            await context.Response.WriteAsync(context.Request.Path == "/bad" ? "not json" : "true");
        }));
        using var services = new ServiceCollection()
            .AddAsyncHttpPublisher(builder => builder
                .AddConfiguration(o => { o.Name = "partner"; o.Url = app.Url(); o.Key = "k1"; })
                .AddConfiguration(o => { o.Name = "GeneralKey"; o.Url = app.Url(); o.Key = "k2"; }))
            .BuildServiceProvider();
        using var scope = services.CreateScope();
        var publisher = scope.ServiceProvider.GetRequiredService<IAsyncHttpPublisher>();

        Assert.True(await publisher.Publish("partner", "ok", new AsyncRequestData<string> { RequestId = "r1" }));
        // The overload without a configuration name sends with the "GeneralKey" configuration, as
        // the k2 key in the second received entry shows.
        Assert.True(await publisher.Publish("ok", new AsyncRequestData<string> { RequestId = "r2" }));
        Assert.True(await publisher.Publish("partner", "ok", "{\"a\":1}"));

        // Each publish is awaited before the next one starts, so the queue holds the requests in
        // call order.
        Assert.Collection(received,
            r => Assert.Equal(("k1", true), (r.Key, r.Body.Contains("\"RequestId\":\"r1\""))),
            r => Assert.Equal(("k2", true), (r.Key, r.Body.Contains("\"RequestId\":\"r2\""))),
            r => Assert.Equal(("k1", "{\"a\":1}"), r));

        // With 2 passed, /bad is called three times before the call throws an exception whose
        // message is the reply text.
        var error = await Assert.ThrowsAsync<Exception>(() => publisher.Publish("partner", "bad", "{}", 2));
        Assert.Equal("not json", error.Message);
        Assert.Equal(3, badCalls);
    }

    [Fact]
    public async Task The_receiver_guard_admits_only_a_key_of_its_scope()
    {
        await using var app = await LocalServer.StartAsync(app => app.MapControllers(), builder =>
        {
            builder.Services.AddControllers().AddApplicationPart(typeof(GuardedController).Assembly);
            builder.Services.AddAsyncReceiver(o => { o.Scope = "orders"; o.Key = "k1"; });
            // This receiver belongs to the "billing" scope, so it does not cover the "orders"
            // action.
            builder.Services.AddAsyncReceiver(o => { o.Scope = "billing"; o.Key = "k2"; });
        });
        using var client = new HttpClient();

        async Task<HttpStatusCode> Send(string key)
        {
            using var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, app.Url() + "/orders");
            if (key != null)
                request.Headers.Add("X-API-KEY", key);
            return (await client.SendAsync(request)).StatusCode;
        }

        Assert.Equal(HttpStatusCode.OK, await Send("k1"));
        // The key comparison ignores case, so "K1" is admitted.
        Assert.Equal(HttpStatusCode.OK, await Send("K1"));
        Assert.Equal(HttpStatusCode.Forbidden, await Send("wrong"));
        Assert.Equal(HttpStatusCode.Forbidden, await Send(null));
        // k2 is a valid key for the "billing" scope, but the "orders" action refuses it.
        Assert.Equal(HttpStatusCode.Forbidden, await Send("k2"));
    }
}
