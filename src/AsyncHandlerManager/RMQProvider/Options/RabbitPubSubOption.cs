/*
 * Settings bag for one exchange, queue and routing key used when publishing or subscribing. It
 * also carries the flags, the headers to publish and argument maps keyed by the
 * BasicPropertiesNames enum.
 */
using AsyncHandlerManager.RMQProvider.Constants;
using AsyncHandlerManager.RMQProvider.Enums;
using System.Collections.Generic;

namespace AsyncHandlerManager.RMQProvider.Options
{

    public sealed class RabbitPubSubOption
    {

        public string Name { get; set; }
        public string Exchange { get; set; }
        public string Queue { get; set; }
        public string RouteKey { get; set; }
        public ExchangeTypeNames ExchangeType { get; set; }
        public bool Durable { get; set; }
        public bool AutoDelete { get; set; }
        public bool Exclusive { get; set; }
        public bool Mandatory { get; set; }
        public int WaitForConfirmsSecond { get; set; }
        public Dictionary<string, object> PublishHeaders { get; set; }
        public Dictionary<BasicPropertiesNames, BasicPropertiesValues> ExchangeArgs { get; set; }
        public Dictionary<BasicPropertiesNames, BasicPropertiesValues> QueueArgs { get; set; }
        public Dictionary<BasicPropertiesNames, BasicPropertiesValues> QueueBindArgs { get; set; }


        /// <summary>
        /// Leaves every property at its default: strings and dictionaries are null, flags are false
        /// and numbers are zero until the caller assigns them.
        /// </summary>
        public RabbitPubSubOption()
        {
        }
    }
}
