/*
 * Maps PlatformErrors codes to user-facing messages. The map is filled once by the static
 * constructor, and GetError reads it with a lookup that falls back to the enum name.
 */
using System.Collections.Generic;

namespace RennoVik.SSO.Utils.Exceptions.Extensions
{
    public static class PlatformErrorDescription
    {
        /// <summary>
        /// Written only in the static constructor and only read afterwards, so concurrent GetError
        /// calls always see a complete map.
        /// </summary>
        private static readonly Dictionary<PlatformErrors, string> _errorDescriptions;

        static PlatformErrorDescription()
        {
            // Add throws on a repeated code. An exception here fails the type initializer, and
            // every later use of the class then throws TypeInitializationException.
            _errorDescriptions = new Dictionary<PlatformErrors, string>();
            // None maps to "OK", so asking for the success code still gives a readable message.
            _errorDescriptions.Add(PlatformErrors.None, "OK");
            _errorDescriptions.Add(PlatformErrors.InvalidMerchant, "Merchant not exists.");
            _errorDescriptions.Add(PlatformErrors.InvalidCurrency, "Currency not exists.");
            _errorDescriptions.Add(PlatformErrors.InvalidAmount, "Amount is invalid.");
            _errorDescriptions.Add(PlatformErrors.ErrorAuthenticate, "Authentication error, username, token or password not exists.");
			_errorDescriptions.Add(PlatformErrors.InvalidToken, "Token is invalid.");
            _errorDescriptions.Add(PlatformErrors.InvalidPhone, "SMS validation error, invalid phone number or SMS service error. Please, try again.");
            _errorDescriptions.Add(PlatformErrors.KYCAlreadyValidated, "SMS validation already done. You can make payment.");
            _errorDescriptions.Add(PlatformErrors.TransactionNumberInvalid, "Invalid transaction number.");
			_errorDescriptions.Add(PlatformErrors.TransactionNumberDuplicate, "Transaction number already exists.");
            _errorDescriptions.Add(PlatformErrors.TransactionNumberEmpty, "Transaction number can not be empty.");
            _errorDescriptions.Add(PlatformErrors.TransactionError, "Transaction error.");
            _errorDescriptions.Add(PlatformErrors.TransactionTimeout, "Transaction timed out.");
            _errorDescriptions.Add(PlatformErrors.TransactionAddressInvalid, "Invalid transaction address.");
            _errorDescriptions.Add(PlatformErrors.UnAuthorizedRequest, "UnAuthorized request.");
            // CacheAllocationFailed is raised when a cache allocator returns null, and
            // MemcacheItem raises CacheLockFailed when its first memcached Set fails.
            _errorDescriptions.Add(PlatformErrors.CacheAllocationFailed, "Cache Allocation Failed.");
            _errorDescriptions.Add(PlatformErrors.CacheLockFailed, "Cache Lock Failed.");
            _errorDescriptions.Add(PlatformErrors.GeneralError, "General Error.");
            _errorDescriptions.Add(PlatformErrors.UnknownError, "Unknown Error.");
        }

        /// <summary>
        /// A code with no entry above is described by its name, e.g. "NotFound".
        /// </summary>
        public static string GetError(PlatformErrors num)
        {
            return _errorDescriptions.TryGetValue(num, out var description) ? description : num.ToString();
        }
    }
}
