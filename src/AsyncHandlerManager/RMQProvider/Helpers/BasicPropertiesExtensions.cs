using AsyncHandlerManager.RMQProvider.Constants;
using AsyncHandlerManager.RMQProvider.EnumHelper;

namespace AsyncHandlerManager.RMQProvider.Helpers
{
    public static class BasicPropertiesExtensions
    {
        /// <summary>
        /// Turns the typed arguments into the RabbitMQ argument table of their strings, e.g.
        /// DelayedType: Direct gives "x-delayed-type": "direct".
        /// </summary>
        public static Dictionary<string, object> ToStringObject(this IDictionary<BasicPropertiesNames, BasicPropertiesValues> args)
        {
            return args.ToDictionary(
                arg => EnumHelper<BasicPropertiesNames>.GetStringValue(arg.Key),
                arg => (object)EnumHelper<BasicPropertiesValues>.GetStringValue(arg.Value));
        }
    }
}
