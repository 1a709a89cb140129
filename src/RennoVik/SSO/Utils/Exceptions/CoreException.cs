using RennoVik.SSO.Utils.Exceptions.Extensions;
using System;

namespace RennoVik.SSO.Utils.Exceptions
{
    /// <summary>
    /// Exception for a platform error; one made from a message alone counts as GeneralError.
    /// </summary>
    public class CoreException : Exception
    {
        public CoreException(string message) : base(message) { }

        public PlatformErrors Error { get; private set; } = PlatformErrors.GeneralError;

        public static void Throw(PlatformErrors error, string message)
        {
            throw new CoreException(message) { Error = error };
        }
    }
}
