namespace RennoVik.SSO.Configuration
{
    /// <summary>
    /// Settings the host app sets at start, e.g. by binding its "Files" and "Hosts" sections to
    /// these objects.
    /// </summary>
    public static class AppSettings
    {
        public static FilesSettings Files { get; set; } = new FilesSettings();
        public static HostsSettings Hosts { get; set; } = new HostsSettings();
    }

    public class FilesSettings
    {
        public string BasePath { get; set; }
        public string PublicPath { get; set; }
        public string RootPath { get; set; }
        public string FilesDirectory { get; set; }
        public string UploadedFile { get; set; }
    }

    public class HostsSettings
    {
        public string ApiHostName { get; set; }
    }
}
