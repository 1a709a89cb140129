/*
 * Multiple-selection layouts stored as bytes 1 and 2; no member is 0.
 */
namespace RennoVik.SSO.Configuration.Enums
{
    public enum MultipleSelectionsEnum : byte
    {
        Vertical = 1,
        Horizontal = 2
    }
}
