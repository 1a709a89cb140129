/*
 * Selection methods stored as bytes 1 to 3; no member is 0.
 */
namespace RennoVik.SSO.Configuration.Enums
{
    public enum SelectionMethodsEnum : byte
    {
        Radio = 1,
        Checkbox = 2,
        Dropdown = 3
    }
}
