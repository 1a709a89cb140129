/*
 * Collects exchange and queue options for publishing under one RabbitOptionCollection. AddOption
 * appends an option and returns the same collection so calls can be chained, and BuildPush hands
 * back the parent so setup can continue with its host methods.
 */
using System.Collections.Generic;

namespace AsyncHandlerManager.RMQProvider.Options
{
    public sealed class PublisherOptionCollection
    {
        private readonly RabbitOptionCollection parentOptionCollection;

        internal readonly List<RabbitPubSubOption> publisherOptions = new List<RabbitPubSubOption>();

        internal PublisherOptionCollection(RabbitOptionCollection optionCollection)
        {
            parentOptionCollection = optionCollection;
        }

        public PublisherOptionCollection AddOption(RabbitPubSubOption publisherOption)
        {
            publisherOptions.Add(publisherOption);
            return this;
        }

        /// <summary>
        /// Returns back to the parent options collection
        /// </summary>
        public RabbitOptionCollection BuildPush()
        {
            return parentOptionCollection;
        }
    }
}
