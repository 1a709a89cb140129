/*
 * Builds a public static file path by filling a directory pattern with up to four ids and passing
 * it, with the configured file root and the file name, to the file helper.
 */
using RennoVik.SSO.Configuration;
using RennoVik.SSO.Utils.Files;

namespace RennoVik.SSO.Utils.Extensions
{
    public static class FileStaticPathExtention
    {
        public static string GetPath(this string fileRealPath, string directory, string fileName, int id, int? id2 = null, int? id3 = null, int? id4 = null)
        {
            // The ids fill {0} to {3}, and a null id formats as empty. For example, "u/{0}/{1}"
            // with id 5 and no id2 gives "u/5/".
            return FileHelper.CreatePublicStaticPath(string.Format(directory, new object[] {
                 id,
                 id2,
                 id3,
                 id4
            }), AppSettings.Files.RootPath, fileName);
        }
    }
}
