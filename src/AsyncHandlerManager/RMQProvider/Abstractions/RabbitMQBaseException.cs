/*
 * A plain Exception subclass whose three constructors pass the message and inner exception
 * straight to the base class.
 */
namespace AsyncHandlerManager.RMQProvider.Abstractions;
public class RabbitMQBaseException : Exception
{
    public RabbitMQBaseException() : base()
    {
    }

    public RabbitMQBaseException(string message) : base(message)
    {
    }

    public RabbitMQBaseException(string message, Exception exception) : base(message, exception)
    {
    }
}
