// Example host app: CLogger, request logging, the receiver guard, and RabbitMQ publish and consume
// on the broker that appsettings.json names.
using AsyncHandlerManager.HTTPProvider.Abstractions;
using AsyncHandlerManager.HTTPProvider.Extensions;
using AsyncHandlerManager.HTTPProvider.Implementations;
using AsyncHandlerManager.RMQProvider.Abstractions;
using AsyncHandlerManager.RMQProvider.Enums;
using AsyncHandlerManager.RMQProvider.Extensions;
using AsyncHandlerManager.RMQProvider.Interfaces;
using AsyncHandlerManager.RMQProvider.Options;
using LoggingMiddleware;
using LoggingMiddleware.Enums;
using Microsoft.AspNetCore.Mvc;
using RennoVik.SSO.Utils.Localization;
using RennoVik.SSO.Utils.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.InitLogger();

// The same host object is given to both the publisher and the subscriber side, so publishing and
// consuming use one broker.
var rabbit = builder.Configuration.GetSection("Rabbit").Get<RabbitHostOption>();
// The "orders" option uses OrderConsumer's exchange as both exchange and queue name, with route
// key "orders", so the messages published here reach the queue that OrderConsumer reads.
// WaitForConfirmsSecond = 5 makes Publish throw when no confirm arrives within five seconds.
builder.Services.AddRabbitMQProvider(options => options
    .AddPublisherHost(rabbit)
    .AddOption(new RabbitPubSubOption
    {
        Name = "orders", Exchange = OrderConsumer.Exchange, Queue = OrderConsumer.Exchange, RouteKey = "orders",
        ExchangeType = ExchangeTypeNames.Direct, Durable = true, WaitForConfirmsSecond = 5
    })
    .BuildPush()
    .AddSubscriberHost(rabbit).BuildSubscribe()
    .WithRegistration());
builder.Services.AddHostedService<OrderConsumer>();
builder.Services.AddSingleton<UserCultureInfo>();
builder.Services.AddControllers(options => options.RegisterDateTimeProvider(builder.Services));
// Requests to actions marked [AsyncReceiver("orders")] must send an X-API-KEY equal to
// ReceiverKey, ignoring case; otherwise they get 403, as the guard test shows.
builder.Services.AddAsyncReceiver(options => { options.Scope = "orders"; options.Key = builder.Configuration["ReceiverKey"]; });

var app = builder.Build();
app.InitLoggerApp();
// The X-API-KEY value is logged as "***", so the receiver key never reaches the request log.
app.UseLoggingMiddleware(options => options.Exclude(ExcludeParam.RequestHeader, "X-API-KEY", ExcludeAction.Replace, "***"));
app.MapControllers();
app.Run();

public class OrdersController(IRabbitPublishManager publisher) : ControllerBase
{
    [HttpPost("orders")]
    [AsyncReceiver("orders")]
    public IActionResult Post([FromBody] AsyncRequestData<string> order)
    {
        // The 1 must be a key of the connection policy's ClientChannelPool, and "orders" must name
        // a publisher option; otherwise Publish throws. A missed confirm also throws here instead
        // of returning 202.
        publisher.Publish(order, 1, "orders");
        return Accepted();
    }
}

public class OrderConsumer(IRabbitSubscribeManager manager, ILoggerFactory loggerFactory)
    : MessageProcessingBaseService<AsyncRequestData<string>, AsyncRequestData<string>>(manager, loggerFactory)
{
    /// <summary>
    /// Both this consumer and the "orders" publisher option use this name for the exchange and for
    /// the queue.
    /// </summary>
    public const string Exchange = "example.orders";

    protected override string ExchangeName => Exchange;
    protected override ExchangeTypeNames ExchangeType => ExchangeTypeNames.Direct;
    protected override string QueueName => Exchange;
    protected override string RouteKey => "orders";
    protected override ushort PrefetchCount => 10;
    protected override int ClientId => 1;
    protected override int MaxRetryCount => 3;

    protected override void MessageReceived(object sender, MessageReceivedEventArgs<AsyncRequestData<string>> e)
    {
        CLogger.Information("Order {0} received: {1}", e.Message.RequestId, e.Message.Data);
        // Acknowledges the message only after it has been logged.
        e.MessageControl.Ack(false);
    }
}
