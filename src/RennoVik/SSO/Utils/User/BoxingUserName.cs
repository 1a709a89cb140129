/*
 * Joins user name and organization with no separator: "u1" and "org" give "u1org".
 */
namespace RennoVik.SSO.Utils.User
{
    public static class BoxingUserName
    {
        public static string GetUserName(string userName,string organization)
        {
            return $"{userName}{organization}";
        }
    }
}
