/*
 * Root of a fluent RabbitMQ setup that keeps publish hosts and subscribe hosts in separate lists.
 * Each Add…Host call returns the single child collection for that direction, so options added
 * after any host join one shared list rather than one list per host. The children's Build methods
 * return here, and the internal BuildPush and BuildSubscribe hand out the live lists themselves.
 */
using System.Collections.Generic;

namespace AsyncHandlerManager.RMQProvider.Options
{
    public sealed class RabbitOptionCollection
    {
        internal readonly List<RabbitHostOption> rabbitPublishOptions = new List<RabbitHostOption>();
        internal readonly List<RabbitHostOption> rabbitSubscribeOptions = new List<RabbitHostOption>();

        internal readonly PublisherOptionCollection publisherOptionCollection;
        internal readonly SubscriberOptionCollection subscriberOptionCollection;

        internal RabbitOptionCollection()
        {
            publisherOptionCollection = new PublisherOptionCollection(this);
            subscriberOptionCollection = new SubscriberOptionCollection(this);
        }

        public PublisherOptionCollection AddPublisherHost(RabbitHostOption option)
        {
            rabbitPublishOptions.Add(option);
            return publisherOptionCollection;
        }

        public SubscriberOptionCollection AddSubscriberHost(RabbitHostOption option)
        {
            rabbitSubscribeOptions.Add(option);
            return subscriberOptionCollection;
        }

        internal List<RabbitHostOption> BuildPush()
        {
            return rabbitPublishOptions;
        }
        internal List<RabbitHostOption> BuildSubscribe()
        {
            return rabbitSubscribeOptions;
        }

        /// <summary>
        /// Returns this unchanged, so it only serves as a step in a call chain.
        /// </summary>
        public RabbitOptionCollection WithRegistration()
        {
            return this;
        }
    }
}
