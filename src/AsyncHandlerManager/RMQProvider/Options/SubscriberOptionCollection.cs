/*
 * Subscriber side of the option lists. AddOption appends to one list shared by every subscribe
 * host and returns itself for chaining, and BuildSubscribe returns the owning
 * RabbitOptionCollection to continue the chain.
 */
using System.Collections.Generic;

namespace AsyncHandlerManager.RMQProvider.Options
{
    public sealed class SubscriberOptionCollection
    {
        private readonly RabbitOptionCollection parentOptionCollection;

        internal readonly List<RabbitPubSubOption> subscriberOptions = new List<RabbitPubSubOption>();

        internal SubscriberOptionCollection(RabbitOptionCollection optionCollection)
        {
            parentOptionCollection = optionCollection;
        }

        public SubscriberOptionCollection AddOption(RabbitPubSubOption subscriberOption)
        {
            subscriberOptions.Add(subscriberOption);
            return this;
        }      

        public RabbitOptionCollection BuildSubscribe()
        {
            return parentOptionCollection;
        }
    }
}
