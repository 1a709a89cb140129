/*
 * Lists an enum's values as their names, in the order Enum.GetValues returns them, yielding each
 * one lazily.
 */
using System;
using System.Collections.Generic;

namespace RennoVik.SSO.Utils.EnumExtenions
{
    public static class EnumHelper
    {
        public static IEnumerable<string> IterateEnumValues<TEnum>() where TEnum : Enum
        {
            foreach (var value in Enum.GetValues(typeof(TEnum)))
            {
                yield return value.ToString();
            }
        }
    }
}
