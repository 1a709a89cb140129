/*
 * Maps the names of RabbitMQ message headers and arguments for retry, delay and dead-letter
 * settings to their wire strings through EnumValue attributes.
 */
using AsyncHandlerManager.RMQProvider.Attributes;

namespace AsyncHandlerManager.RMQProvider.Constants
{
    public enum BasicPropertiesNames
    {
        [EnumValue("async-retry")]
        RetryCount,
        [EnumValue("async-delay")]
        DelayTime,
        [EnumValue("x-delayed-type")]
        DelayedType,
        [EnumValue("x-dead-letter-exchange")]
        DeadLetterExchange,
        [EnumValue("x-delay")]
        XDelay
    }
}
