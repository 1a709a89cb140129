/*
 * Lists RabbitMQ exchange types numbered from 1, and each member's Display name holds the exact
 * exchange type string that the broker expects.
 */
using System.ComponentModel.DataAnnotations;

namespace AsyncHandlerManager.RMQProvider.Enums
{
    public enum ExchangeTypeNames
    {
        [Display(Name = "direct")]
        Direct = 1,

        [Display(Name = "fanout")]
        Fanout = 2,

        [Display(Name = "headers")]
        Headers = 3,

        [Display(Name = "topic")]
        Topic = 4,

        [Display(Name = "x-delayed-message")]
        XDelayedMessage = 5
    }
}
