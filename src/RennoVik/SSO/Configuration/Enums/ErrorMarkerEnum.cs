namespace RennoVik.SSO.Configuration.Enums
{
    /// <summary>
    /// CLogger writes the member's name in front of each message.
    /// </summary>
    public enum ErrorMarkerEnum
    {
        Info,
        Proc,
        Warn,
        Verbose,
        Error
    }
}
