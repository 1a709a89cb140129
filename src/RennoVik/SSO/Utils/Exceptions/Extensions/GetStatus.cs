/*
 * Maps an exception name to a PlatformErrors code by removing "Exception", e.g.
 * "InvalidTokenException" gives InvalidToken; a None result becomes GeneralError.
 */
using System;
using System.Linq;

namespace RennoVik.SSO.Utils.Exceptions.Extensions
{
    public static class GetStatus
    {
        public static PlatformErrors GetPlatformErrors(string key)
        {
            var name = key.Replace("Exception", "");
            var e = Enum.GetValues<PlatformErrors>().Where(x => x.ToString() == name).SingleOrDefault();
            if (e == PlatformErrors.None)
                e = PlatformErrors.GeneralError;
            return e;
        }

    }
}
