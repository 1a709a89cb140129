/*
 * Exception for invalid input data, with or without a custom message.
 */
using System;

namespace RennoVik.SSO.Utils.Exceptions
{
    public class WrongInputDataException : Exception
    {
        public WrongInputDataException() { }

        public WrongInputDataException(string message) : base(message) { }
    }
}
