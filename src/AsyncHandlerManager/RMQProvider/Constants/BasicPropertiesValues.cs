/*
 * Maps RabbitMQ exchange type names, including the delayed-message plugin type, and a delay value
 * key to their string forms through EnumValue attributes.
 */
using AsyncHandlerManager.RMQProvider.Attributes;

namespace AsyncHandlerManager.RMQProvider.Constants
{
    public enum BasicPropertiesValues
    {
        [EnumValue("direct")]
        Direct,
        [EnumValue("fanout")]
        Fanout,
        [EnumValue("headers")]
        Headers,
        [EnumValue("topic")]
        Topic,
        [EnumValue("x-delayed-message")]
        XDelayedMessage,
        [EnumValue("DelayTimeValue")]
        DelayTimeValue
    }
}
