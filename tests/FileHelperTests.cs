/*
 * Exercises the file helpers against a temporary directory. Each test instance gets its own
 * folder, which the constructor writes into the static AppSettings.Files, and Dispose deletes the
 * folder. The tests cover moving uploads, pruning images no longer linked from text, building
 * public URLs, copying directory trees, cloning entities and normalising paths.
 */
using Microsoft.AspNetCore.Http;
using RennoVik.SSO.Configuration;
using RennoVik.SSO.Data.Abstracts;
using RennoVik.SSO.Utils.Extensions;
using RennoVik.SSO.Utils.Files;
using System.Text;

namespace Tests;

public class FileHelperTests : IDisposable
{
    public class Course : BaseEntityModel
    {
        public string Name { get; set; }
        public List<Course> Parts { get; set; } = new();
        public byte[] Logo { get; set; }
        public List<string> Tags { get; set; }
    }

    /// <summary>
    /// A fresh GUID per instance, so files from one test never show up in another.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));

    public FileHelperTests()
    {
        // BasePath and RootPath both point at the temporary folder, so uploads and public files
        // land where Dispose removes them.
        AppSettings.Files = new FilesSettings
        {
            BasePath = root, PublicPath = "public", RootPath = root, FilesDirectory = "files", UploadedFile = "uploads/{0}"
        };
        AppSettings.Hosts = new HostsSettings { ApiHostName = "http://api.local" };
    }

    public void Dispose()
    {
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    /// <summary>
    /// Creates the parent directories first, because File.WriteAllText does not.
    /// </summary>
    private static void Write(string path, string text = "x")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    [Fact]
    public async Task An_upload_is_moved_under_the_base_path_with_a_new_name()
    {
        // The form file reads all 3 bytes of the in-memory stream, starting at offset 0.
        var upload = new FormFile(new MemoryStream(Encoding.UTF8.GetBytes("pdf")), 0, 3, "file", "report.pdf");

        var saved = await upload.MoveUploadedFile("docs");

        // The stored name is numeric, keeps the original extension and is relative to the base
        // path, prefixed with the folder.
        Assert.Matches(@"^docs/\d+\.pdf$", saved);
        Assert.Equal("pdf", File.ReadAllText(Path.Combine(root, saved)));
        // With no folder the name has no directory part.
        Assert.Matches(@"^\d+\.pdf$", await upload.MoveUploadedFile(null));
    }

    [Fact]
    public async Task Images_that_the_text_no_longer_links_are_deleted()
    {
        var folder = Path.Combine(root, "public", "news", "5");
        Write(Path.Combine(folder, "keep.png"));
        Write(Path.Combine(folder, "drop.png"));

        // The kept image is matched by file name regardless of case or host: KEEP.png in the link
        // spares keep.png under public/news/5.
        await FileHelper.DeleteNotExistingImages(5, "<img src=\"https://cdn.local/news/5/KEEP.png\">", "news");
        Assert.Equal(new[] { "keep.png" }, Directory.GetFiles(folder).Select(Path.GetFileName));

        // Blank text links nothing, so every image in the folder is deleted.
        await FileHelper.DeleteNotExistingImages(5, " ", "news");
        Assert.Empty(Directory.GetFiles(folder));
    }

    [Fact]
    public void A_public_path_names_the_first_file_that_starts_with_the_name()
    {
        Write(Path.Combine(root, "files", "users", "5", "avatar123.png"));

        // The file is found by its "avatar" prefix under files/users/5. Its URL joins the API
        // host, the formatted folder and the UploadedFile pattern.
        Assert.Equal("http://api.local/users/5/uploads/avatar123.png", "".GetPath("users/{0}", "avatar", 5));
        // No file starts with the name, so the result is an empty string.
        Assert.Equal("", FileHelper.CreatePublicStaticPath("users/5", root, "missing"));
        // A folder that does not exist also gives an empty string.
        Assert.Equal("", FileHelper.CreatePublicStaticPath("users/6", root, "avatar"));
    }

    [Fact]
    public void CopyAllFiles_makes_the_target_a_copy_of_the_source()
    {
        var source = Path.Combine(root, "source");
        var target = Path.Combine(root, "target");
        Write(Path.Combine(source, "sub", "deeper", "a.txt"), "a");
        Write(Path.Combine(target, "old", "stale.txt"));
        FileHelper.CheckOrCreateDirectory(Path.Combine(source, "empty"));

        FileHelper.CopyAllFiles(source, target);
        // Copying twice shows that a target which already exists is handled. The assertion below
        // shows the stale file is gone and only the copied file remains.
        FileHelper.CopyAllFiles(source, target);

        Assert.Equal(new[] { Path.Combine(target, "sub", "deeper", "a.txt") }, Directory.GetFiles(target, "*", SearchOption.AllDirectories));
        Assert.Equal("a", File.ReadAllText(Path.Combine(target, "sub", "deeper", "a.txt")));
    }

    [Fact]
    public void CloneEntity_copies_the_graph_with_every_id_reset()
    {
        // The part is itself a Course, so the graph is nested, and it also holds a byte array and
        // a list.
        var course = new Course { Id = 1, Name = "c", Parts = { new Course { Id = 2, Name = "p" } }, Logo = new byte[] { 7 }, Tags = new() { "t" } };

        var clone = course.CloneEntity();
        var copy = course.Clone();

        // CloneEntity resets Id to 0 on the root and on the nested part but keeps the other
        // values.
        Assert.Equal((0, "c", 0, "p"), (clone.Id, clone.Name, clone.Parts[0].Id, clone.Parts[0].Name));
        Assert.Equal(((byte)7, "t"), (clone.Logo.Single(), clone.Tags[0]));
        // Clone keeps the ids but still copies nested objects, as NotSame shows.
        Assert.Equal((1, 2), (copy.Id, copy.Parts[0].Id));
        Assert.NotSame(course.Parts[0], copy.Parts[0]);
    }

    [Fact]
    public void NormalizePath_folds_slashes_but_keeps_the_scheme()
    {
        // Doubled slashes and backslashes fold into single forward slashes, while the "//" after
        // the scheme survives.
        Assert.Equal("https://a.local/x/y/z", "https://a.local//x\\y//z".NormalizePath());
        Assert.Equal("/x/y", "\\\\x//y".NormalizePath());
    }
}
