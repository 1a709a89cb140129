using AsyncHandlerManager.RMQProvider.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace AsyncHandlerManager.RMQProvider.EnumHelper
{
    /// <summary>
    /// Reads the strings that the attributes on a member of T give it.
    /// </summary>
    public static class EnumHelper<T> where T : Enum
    {
        /// <summary>
        /// The member's [Display(Name)], e.g. "x-delayed-message" for ExchangeTypeNames.XDelayedMessage.
        /// </summary>
        public static string GetDisplayValue(T value)
        {
            return typeof(T).GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>()?.Name;
        }

        /// <summary>
        /// The member's [EnumValue], e.g. "x-dead-letter-exchange" for BasicPropertiesNames.DeadLetterExchange.
        /// </summary>
        public static string GetStringValue(T value)
        {
            return typeof(T).GetField(value.ToString())?.GetCustomAttribute<EnumValueAttribute>()?.Value;
        }
    }
}
