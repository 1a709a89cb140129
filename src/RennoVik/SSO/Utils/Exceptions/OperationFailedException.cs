using System;

namespace RennoVik.SSO.Utils.Exceptions
{
    /// <summary>
    /// Exception for an operation that could not be completed, such as a cache lock or write.
    /// </summary>
    public class OperationFailedException : Exception
    {
        public OperationFailedException(string message) : base(message) { }
    }
}
