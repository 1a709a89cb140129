/*
 * Adds the key only for a non-null value; TryAdd leaves an existing key's value unchanged instead
 * of throwing.
 */
using System.Collections.Generic;

namespace RennoVik.SSO.Utils.Extensions
{
    public static class DictionaryExtensions
    {
        public static void AddIfNotNull<T>(this IDictionary<string, T> dictionary, string key, T value)
        {
            if (value != null)
            {
                dictionary.TryAdd(key, value);
            }
        }
    }
}
