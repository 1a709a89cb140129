/*
 * Exception that carries a typed ErrorData payload from an external call and keeps the default
 * message.
 */
using System;

namespace RennoVik.SSO.Utils.Exceptions
{
    public class CallManagerException<TExternalException> : Exception
    {
        public CallManagerException() : base()
        {

        }

        public TExternalException ErrorData { get; set; }
    }
}
