/*
 * Base class for a hosted RabbitMQ consumer. The constructor declares the exchange and queue
 * described by the derived class's abstract properties and opens a consumer with manual
 * acknowledgement. For each delivery it deserializes the body and runs BeforeProcessing,
 * MessageReceived and AfterProcessing. The handler receives a MessageReceivedEventArgs through
 * which it must settle the delivery, either by acking or nacking through MessageControl or by
 * calling Requeue, which republishes with a decremented retry header. Exceptions from parsing or
 * processing are logged, and the delivery is nacked without requeue.
 */
using AsyncHandlerManager.RMQProvider.Constants;
using AsyncHandlerManager.RMQProvider.EnumHelper;
using AsyncHandlerManager.RMQProvider.Enums;
using AsyncHandlerManager.RMQProvider.Helpers;
using AsyncHandlerManager.RMQProvider.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System.Text;

namespace AsyncHandlerManager.RMQProvider.Abstractions;
public abstract class MessageProcessingBaseService<TRequest, TResponse> : BackgroundService
{
    private readonly IRabbitSubscribeManager rabbitSubscribeManager;
    private readonly ILogger logger;

    /// <summary>
    /// All the abstract properties are read inside the base constructor, before the derived
    /// constructor body runs, so overrides must not depend on fields that the derived constructor
    /// sets.
    /// </summary>
    protected abstract string ExchangeName { get; }
    protected abstract ExchangeTypeNames ExchangeType { get; }
    protected abstract string QueueName { get; }
    protected abstract string RouteKey { get; }
    protected abstract ushort PrefetchCount { get; }
    protected abstract int ClientId { get; }
    /// <summary>
    /// This is the starting retry budget that Requeue uses when a delivery carries no retry header.
    /// </summary>
    protected abstract int MaxRetryCount { get; }
    /// <summary>
    /// These three are optional. If they are not overridden they are null, and the declarations get
    /// no extra arguments.
    /// </summary>
    protected virtual IDictionary<BasicPropertiesNames, BasicPropertiesValues> ExchangeArgs { get; }
    protected virtual IDictionary<BasicPropertiesNames, BasicPropertiesValues> QueueArgs { get; }
    protected virtual IDictionary<BasicPropertiesNames, BasicPropertiesValues> QueueBindArgs { get; }

    private bool IsStopped { get; set; } = true;

    protected MessageProcessingBaseService(IRabbitSubscribeManager rabbitSubscribeManager, ILoggerFactory loggerFactory)
    {
        this.rabbitSubscribeManager = rabbitSubscribeManager;
        this.logger = loggerFactory.CreateLogger(this.GetType().Name);
        // ClientId selects a connection already opened by IRabbitSubscribeManager. If no
        // connection is stored under that id, connection is null and CreateModel throws, so the
        // service fails to construct.
        rabbitSubscribeManager.AppClientConnections.TryGetValue(ClientId, out var connection);
        var channel = connection!.CreateModel();

        DeclareExchangeQueue(
            channel: channel,
            exchangeName: ExchangeName,
            queueName: QueueName,
            exchangeType: ExchangeType,
            routeKey: RouteKey,
            exchangeArgs: ExchangeArgs,
            queueArgs: QueueArgs,
            queueBindArgs: QueueBindArgs
            );

        // Prefetch size 0 means no byte limit. At most PrefetchCount unacknowledged deliveries are
        // pushed to this channel at once, so deliveries left unsettled stall the consumer.
        channel.BasicQos(0, PrefetchCount, false);

        var consumer = new EventingBasicConsumer(channel);

        this.MessageReceivedHandler += MessageReceived;
        // Runs once per delivery and calls Execute synchronously within the event.
        consumer.Received += (ch, ea) =>
        {

            try
            {
                var body = ea.Body.ToArray();
                // The body is read as UTF-8 JSON into TResponse; a body that fails to parse throws
                // into the catch below.
                var request = JsonConvert.DeserializeObject<TResponse>(Encoding.UTF8.GetString(body));

                Execute(ch, new MessageReceivedEventArgs<TResponse>(ch as EventingBasicConsumer, request, ea.DeliveryTag, ea, ExchangeName, RouteKey, MaxRetryCount));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, string.Empty);
                // The nack is sent without requeue so a failing message is not redelivered in a
                // loop; if the queue has a dead-letter exchange, the message goes there.
                channel.BasicNack(ea.DeliveryTag, false, false);
            }
        };

        channel.CallbackException += Channel_CallbackException;

        // autoAck is false, so nothing is acknowledged unless the handler acks, nacks or requeues
        // through the event args.
        channel.BasicConsume(QueueName, false, consumer);
        this.IsStopped = false;

    }

    /// <summary>
    /// Logs exceptions that the client reports from channel callbacks; it does not settle any
    /// delivery.
    /// </summary>
    private void Channel_CallbackException(object? sender, CallbackExceptionEventArgs e)
    {
        logger.LogError(e.Exception, string.Empty);
    }

    /// <summary>
    /// We are sure that queues are declared if exchange is declared so there is no need to check declaration of queue again if we know explicitly that exchange is declared
    /// </summary>
    protected void DeclareExchangeQueue(
    IModel channel,
    string? exchangeName,
    string queueName,
    ExchangeTypeNames exchangeType,
    string routeKey,
    IDictionary<BasicPropertiesNames, BasicPropertiesValues>? exchangeArgs = default,
    IDictionary<BasicPropertiesNames, BasicPropertiesValues>? queueArgs = default,
    IDictionary<BasicPropertiesNames, BasicPropertiesValues>? queueBindArgs = default
        )
    {
        try
        {
            // The exchange is declared durable and not auto-deleted; its type string is the enum's
            // display value.
            var exchangeTypeString = EnumHelper<ExchangeTypeNames>.GetDisplayValue(exchangeType);
            channel.ExchangeDeclare(exchangeName, exchangeTypeString, true, false, exchangeArgs?.ToStringObject());

            IDictionary<string, object>? _queueArgs = new Dictionary<string, object>();

            var deadLetterArg = new Dictionary<string, object>();

            // Delayed-message exchanges also get a fanout exchange and a queue, both named
            // <exchange>_DeadLetter (for example orders_DeadLetter for orders). The main queue
            // dead-letters into them, and that queue in turn dead-letters back to the main
            // exchange.
            if (exchangeType == ExchangeTypeNames.XDelayedMessage)
            {
                // Declare the Dead Letter Exchange
                channel.ExchangeDeclare($"{exchangeName}_DeadLetter", RabbitMQ.Client.ExchangeType.Fanout);

                deadLetterArg.Add($"{EnumHelper<BasicPropertiesNames>.GetStringValue(BasicPropertiesNames.DeadLetterExchange)}", $"{exchangeName}_DeadLetter");

                // Declare the Dead Letter Queue
                channel.QueueDeclare($"{exchangeName}_DeadLetter", true, false, false, new Dictionary<string, object> { { $"{EnumHelper<BasicPropertiesNames>.GetStringValue(BasicPropertiesNames.DeadLetterExchange)}", $"{exchangeName}" } });

                // Bind the Dead Letter Queue to the Dead Letter Exchange
                channel.QueueBind($"{exchangeName}_DeadLetter", $"{exchangeName}_DeadLetter", string.Empty);
            }

            if (queueArgs is not null)
            {

                _queueArgs = queueArgs.ToStringObject();
            }


            // TryAdd keeps a dead-letter exchange given in QueueArgs over the generated one; for
            // other exchange types deadLetterArg is empty and nothing is added.
            foreach (KeyValuePair<string, object> arg in deadLetterArg)
                _queueArgs!.TryAdd(arg.Key, arg.Value);


            // The queue is durable, shared, and kept when consumers leave; redeclaring it with
            // different arguments makes the broker close the channel.
            channel.QueueDeclare(queueName, durable: true, exclusive: false, autoDelete: false, arguments: _queueArgs);
            // The binding uses RouteKey, the same key Requeue republishes with, so republished
            // copies come back to this queue.
            channel.QueueBind(queueName, exchangeName, routeKey, queueBindArgs?.ToStringObject());
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Every delivery follows this fixed order. An exception in any of the three steps skips the
    /// remaining ones and reaches the consumer's catch.
    /// </summary>
    private void Execute(object sender, MessageReceivedEventArgs<TResponse> e)
    {
        BeforeProcessing(sender, e);
        MessageReceived(sender, e);
        AfterProcessing(sender, e);
    }

    /// <summary>
    /// Consumption is driven by the channel events set up in the constructor; this loop only keeps
    /// the hosted service alive. Because the delay ignores the token, stopping can take up to a
    /// second.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(1000);
        }
    }

    protected virtual void BeforeProcessing(object sender, MessageReceivedEventArgs<TResponse> e)
    {
    }

    protected virtual void AfterProcessing(object sender, MessageReceivedEventArgs<TResponse> e)
    {
    }

    protected abstract void MessageReceived(object sender, MessageReceivedEventArgs<TResponse> e);
    private event EventHandler<MessageReceivedEventArgs<TResponse>> MessageReceivedHandler;


    /// <summary>
    /// Per-delivery context handed to handlers: the parsed message plus the channel, delivery tag
    /// and original properties needed to settle or republish it.
    /// </summary>
    public class MessageReceivedEventArgs<TMessage> : EventArgs
    {

        private readonly BasicDeliverEventArgs basicDeliverEventArgs;
        private readonly EventingBasicConsumer sender;
        private readonly string exchangeName;
        private readonly string routeKey;
        private readonly int maxRetryCount;

        public MessageReceivedEventArgs(
            EventingBasicConsumer sender,
            TMessage message,
            ulong deliveryTag,
            BasicDeliverEventArgs basicDeliverEventArgs,
            string exchangeName,
            string routeKey,
            int maxRetryCount
            )
        {

            this.Message = message;
            this.DeliveryTag = deliveryTag;
            this.basicDeliverEventArgs = basicDeliverEventArgs;
            this.sender = sender;
            this.exchangeName = exchangeName;
            this.routeKey = routeKey;
            this.maxRetryCount = maxRetryCount;
            // MessageControl is bound to this delivery's tag on the consumer's channel, because a
            // delivery tag is valid only on the channel that delivered it.
            this.MessageControl = new MessageController(sender, deliveryTag);
        }

        public TMessage Message { get; }

        /// <summary>
        /// Adds to the delivered message's own headers, which Requeue republishes; Add throws if
        /// the key is already present.
        /// </summary>
        public void AddHeader(BasicPropertiesNames key, BasicPropertiesValues value)
        {
            this.BasicProperties.Headers = this.BasicProperties.Headers ?? new Dictionary<string, object>();
            this.BasicProperties.Headers.Add(EnumHelper<BasicPropertiesNames>.GetStringValue(key), EnumHelper<BasicPropertiesValues>.GetStringValue(value));
        }

        /// <summary>
        /// Works like the overload above, but stores the value as given instead of converting it
        /// through EnumHelper.
        /// </summary>
        public void AddHeader(BasicPropertiesNames key, object value)
        {
            this.BasicProperties.Headers = this.BasicProperties.Headers ?? new Dictionary<string, object>();
            this.BasicProperties.Headers.Add(EnumHelper<BasicPropertiesNames>.GetStringValue(key), value);
        }

        /// <summary>
        /// Reads the retry header. When the headers or that header are absent, it returns the full
        /// maxRetryCount, so a first delivery starts with the whole budget.
        /// </summary>
        public int GetRetryCount()
        {
            object? retryCount = null;
            this.BasicProperties.Headers?.TryGetValue(EnumHelper<BasicPropertiesNames>.GetStringValue(BasicPropertiesNames.RetryCount), out retryCount);
            return (int?)retryCount ?? maxRetryCount;
        }

        /// <summary>
        /// Writes through the indexer, unlike AddHeader, so it can replace an existing count.
        /// </summary>
        public void SetRetryCount(int retryCount)
        {
            this.BasicProperties.Headers = this.BasicProperties.Headers ?? new Dictionary<string, object>();
            this.BasicProperties.Headers[EnumHelper<BasicPropertiesNames>.GetStringValue(BasicPropertiesNames.RetryCount)] = retryCount;
        }

        /// <summary>
        /// Both optional headers use TryAdd, so a delay or retry header already on the message is
        /// kept, and -1 leaves the headers as they are. With maxRetryCount 3, the first delivery
        /// has no header, so 3 is read and 2 is written, the copy is republished, and the original
        /// is acked. Later deliveries write 1 and then 0, and the delivery carrying 0 is nacked,
        /// which makes four deliveries in total.
        /// </summary>
        public void Requeue(int delay = -1, int retry = -1)
        {
            if (delay != -1)
            {
                this.BasicProperties.Headers = this.BasicProperties.Headers ?? new Dictionary<string, object>();
                this.BasicProperties.Headers!.TryAdd(EnumHelper<BasicPropertiesNames>.GetStringValue(BasicPropertiesNames.XDelay), delay);
            }

            if (retry != -1)
            {
                this.BasicProperties.Headers = this.BasicProperties.Headers ?? new Dictionary<string, object>();
                this.BasicProperties.Headers!.TryAdd(EnumHelper<BasicPropertiesNames>.GetStringValue(BasicPropertiesNames.RetryCount), retry);
            }

            int retryCount = GetRetryCount();
            if (retryCount > 0)
            {
                SetRetryCount(--retryCount); // Decrement retryCount for next retry
                // Publisher confirms are turned on for the consumer's channel so the copy is known
                // to be accepted before the original is acked.
                sender.Model.ConfirmSelect();

                sender.Model.BasicPublish(exchangeName, routeKey, BasicProperties, basicDeliverEventArgs.Body);

                // Waits at most two seconds. On a timeout the original stays unacknowledged, and
                // the TimeoutException, if the handler does not catch it, reaches the Received
                // catch, which nacks the original.
                sender.Model.WaitForConfirms(new TimeSpan(0, 0, 2), out bool isPublishingTimedOut);

                if (isPublishingTimedOut)
                {
                    throw new TimeoutException("Subscribe Requeue Republish");
                }

                sender.Model.BasicAck(DeliveryTag, false);
            }
            else
            {
                // Once the budget is spent, the message is nacked without requeue, which sends it
                // to the queue's dead-letter exchange if one is set.
                sender.Model.BasicNack(DeliveryTag, false, false);
            }
        }

        /// <summary>
        /// Points at the delivered message's own properties, so header changes are made in place
        /// and carried into the republish.
        /// </summary>
        internal IBasicProperties BasicProperties => basicDeliverEventArgs.BasicProperties;
        public ulong DeliveryTag { get; }
        public MessageController MessageControl { get; }

        /// <summary>
        /// Settles this one delivery directly. Setting multiple to true also covers every earlier
        /// unsettled tag on the channel, and setting requeue to true on Nack puts the message back
        /// on the queue instead of dead-lettering it.
        /// </summary>
        public class MessageController
        {
            private readonly ulong deliveryTag;
            private readonly EventingBasicConsumer consumer;

            public MessageController(EventingBasicConsumer consumer, ulong deliveryTag)
            {
                this.consumer = consumer;
                this.deliveryTag = deliveryTag;
            }

            public void Ack(bool multiple)
            {
                this.consumer.Model.BasicAck(this.deliveryTag, multiple);
            }

            public void Nack(bool multiple, bool requeue)
            {
                this.consumer.Model.BasicNack(this.deliveryTag, multiple, requeue);
            }
        }
    }
}
