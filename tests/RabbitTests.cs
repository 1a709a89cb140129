using AsyncHandlerManager.HTTPProvider.Abstractions;
using AsyncHandlerManager.RMQProvider.Abstractions;
using AsyncHandlerManager.RMQProvider.Constants;
using AsyncHandlerManager.RMQProvider.Enums;
using AsyncHandlerManager.RMQProvider.Extensions;
using AsyncHandlerManager.RMQProvider.Interfaces;
using AsyncHandlerManager.RMQProvider.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;
using System.Collections.Concurrent;

namespace Tests;

public class RabbitTests
{
    /// <summary>
    /// One GUID per test run, so exchange and queue names never clash with ones left by earlier
    /// runs.
    /// </summary>
    private static readonly string Run = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Next blocks until a delivery arrives or the timeout ends, and returns null on timeout.
    /// </summary>
    public class Inbox : BlockingCollection<(object Message, int RetryCount)>
    {
        public (object Message, int RetryCount)? Next(int seconds = 10)
        {
            return TryTake(out var item, TimeSpan.FromSeconds(seconds)) ? item : null;
        }
    }

    /// <summary>
    /// Each subclass has its own exchange and queue; prefetch 1, so a delivery left unsettled
    /// holds back the next one.
    /// </summary>
    public abstract class Consumer<TData> : MessageProcessingBaseService<AsyncRequestData<TData>, AsyncRequestData<TData>>
    {
        private readonly Inbox inbox;

        protected Consumer(IRabbitSubscribeManager manager, ILoggerFactory loggerFactory, Inbox inbox) : base(manager, loggerFactory)
        {
            this.inbox = inbox;
        }

        /// <summary>
        /// Named after the concrete consumer type, matching the publisher option that StartHost
        /// builds for the same type.
        /// </summary>
        protected override string ExchangeName => Exchange(GetType());
        protected override ExchangeTypeNames ExchangeType => ExchangeTypeNames.Direct;
        protected override string QueueName => ExchangeName;
        protected override string RouteKey => "key";
        protected override ushort PrefetchCount => 1;
        protected override int ClientId => 1;
        /// <summary>
        /// With one retry allowed, a first delivery reports a retry count of 1.
        /// </summary>
        protected override int MaxRetryCount => 1;

        protected override void MessageReceived(object sender, MessageReceivedEventArgs<AsyncRequestData<TData>> e)
        {
            // The retry count is recorded before Settle, so it shows what this delivery carried.
            inbox.Add((e.Message, e.GetRetryCount()));
            Settle(e);
        }

        protected abstract void Settle(MessageReceivedEventArgs<AsyncRequestData<TData>> e);
    }

    public class AckConsumer(IRabbitSubscribeManager manager, ILoggerFactory loggerFactory, Inbox inbox) : Consumer<string>(manager, loggerFactory, inbox)
    {
        protected override void Settle(MessageReceivedEventArgs<AsyncRequestData<string>> e) => e.MessageControl.Ack(false);
    }

    public class RequeueConsumer(IRabbitSubscribeManager manager, ILoggerFactory loggerFactory, Inbox inbox) : Consumer<string>(manager, loggerFactory, inbox)
    {
        protected override void Settle(MessageReceivedEventArgs<AsyncRequestData<string>> e)
        {
            // The first delivery was published with no headers at all.
            if (e.GetRetryCount() == MaxRetryCount)
                e.AddHeader(BasicPropertiesNames.DelayTime, BasicPropertiesValues.DelayTimeValue);
            // Trace: the first delivery counts 1 and gets the delay header before Requeue. The
            // second counts 0 and is requeued again, and no third delivery comes.
            e.Requeue();
        }
    }

    public class NumberConsumer(IRabbitSubscribeManager manager, ILoggerFactory loggerFactory, Inbox inbox) : Consumer<int>(manager, loggerFactory, inbox)
    {
        protected override void Settle(MessageReceivedEventArgs<AsyncRequestData<int>> e) => e.MessageControl.Ack(false);
    }

    private static string Exchange(Type consumer) => $"tests.{consumer.Name}.{Run}";

    /// <summary>
    /// The broker's default guest account on the default virtual host.
    /// </summary>
    private static readonly RabbitHostOption Local = new RabbitHostOption
    {
        ApiClientSettingId = 1, HostName = "127.0.0.1", Port = 5672, UserName = "guest", Password = "guest", VHost = "/"
    };

    private static async Task<IHost> StartHost<TConsumer>(Inbox inbox) where TConsumer : class, IHostedService
    {
        var builder = Host.CreateApplicationBuilder();
        builder.Logging.ClearProviders();
        // The publisher and subscriber both use the local broker. The option named "test" is what
        // Publish refers to.
        builder.Services.AddRabbitMQProvider(options => options
            .AddPublisherHost(Local)
            .AddOption(new RabbitPubSubOption
            {
                Name = "test", Exchange = Exchange(typeof(TConsumer)), Queue = Exchange(typeof(TConsumer)), RouteKey = "key",
                ExchangeType = ExchangeTypeNames.Direct, Durable = true, WaitForConfirmsSecond = 5
            })
            .BuildPush()
            .AddSubscriberHost(Local).BuildSubscribe()
            .WithRegistration());
        // Registered as a singleton, so the consumer and the test share one Inbox.
        builder.Services.AddSingleton(inbox);
        builder.Services.AddHostedService<TConsumer>();
        var host = builder.Build();
        await host.StartAsync();
        return host;
    }

    /// <summary>
    /// The queue has the same name as the exchange, so this counts the messages still waiting in
    /// the consumer's queue.
    /// </summary>
    private static uint ReadyMessages(Type consumer)
    {
        using var connection = new ConnectionFactory { HostName = "127.0.0.1" }.CreateConnection();
        using var channel = connection.CreateModel();
        return channel.MessageCount(Exchange(consumer));
    }

    [Fact]
    public async Task Published_messages_arrive_as_sent_and_are_acked()
    {
        var inbox = new Inbox();
        using var host = await StartHost<AckConsumer>(inbox);
        var publisher = host.Services.GetRequiredService<IRabbitPublishManager>();

        publisher.Publish(new AsyncRequestData<string> { RequestId = "r1", Data = "hello" }, 1, "test");
        publisher.Publish(new AsyncRequestData<string> { RequestId = "r2", Data = "again" }, 1, "test");

        // The message arrives with the same RequestId and Data it was sent with.
        var first = (AsyncRequestData<string>)inbox.Next()!.Value.Message;
        Assert.Equal(("r1", "hello"), (first.RequestId, first.Data));
        // With prefetch 1 the second arrives only once the first is acked.
        Assert.Equal("r2", ((AsyncRequestData<string>)inbox.Next()!.Value.Message).RequestId);
    }

    [Fact]
    public async Task Requeue_redelivers_with_one_retry_less_until_the_counter_is_spent()
    {
        var inbox = new Inbox();
        using var host = await StartHost<RequeueConsumer>(inbox);

        host.Services.GetRequiredService<IRabbitPublishManager>().Publish(new AsyncRequestData<string> { RequestId = "r" }, 1, "test");

        Assert.Equal(1, inbox.Next()!.Value.RetryCount);
        Assert.Equal(0, inbox.Next()!.Value.RetryCount);
        // Within two seconds nothing more arrives once the retries are spent, and the queue is
        // left empty.
        Assert.Null(inbox.Next(2));
        Assert.Equal(0u, ReadyMessages(typeof(RequeueConsumer)));
    }

    [Fact]
    public async Task A_body_that_does_not_deserialize_is_rejected_and_the_next_is_handled()
    {
        var inbox = new Inbox();
        using var host = await StartHost<NumberConsumer>(inbox);
        var publisher = host.Services.GetRequiredService<IRabbitPublishManager>();

        // A string payload published to the int consumer; it does not deserialize.
        publisher.Publish(new AsyncRequestData<string> { Data = "not a number" }, 1, "test");
        publisher.Publish(new AsyncRequestData<int> { Data = 7 }, 1, "test");

        // The bad message is not delivered to MessageReceived, and the following one is.
        Assert.Equal(7, ((AsyncRequestData<int>)inbox.Next()!.Value.Message).Data);
        // The bad message is not redelivered, and the queue ends up empty.
        Assert.Null(inbox.Next(2));
        Assert.Equal(0u, ReadyMessages(typeof(NumberConsumer)));
    }
}
