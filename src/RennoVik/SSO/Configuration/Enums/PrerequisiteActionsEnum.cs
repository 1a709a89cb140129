/*
 * Prerequisite actions stored as bytes 1 to 3; no member is 0.
 */
namespace RennoVik.SSO.Configuration.Enums
{
    public enum PrerequisiteActionsEnum : byte
    {
        Hide = 1,
        Unavailable = 2,
        AllowOverride = 3
    }
}
