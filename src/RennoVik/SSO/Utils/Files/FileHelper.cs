/*
 * Static file-system helpers: they store uploads under the configured base path, prune editor
 * images no longer referenced in text, build public URLs for stored files, mirror folders, and
 * make JSON deep copies, one of which sets entity Ids to zero recursively. Folder roots come from
 * AppSettings.Files, so those settings must be loaded before any file method runs. Failures mostly
 * propagate. The exceptions are per-file deletes, which are logged, and URL building, which
 * returns an empty string.
 */
using RennoVik.SSO.Configuration;
using RennoVik.SSO.Data.Abstracts;
using RennoVik.SSO.Utils.Logging;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace RennoVik.SSO.Utils.Files
{
    public static class FileHelper
    {
        /// <summary>
        /// Перемещение загруженного файла в папку вложений
        /// </summary>
        /// <param name="uploadedFile">Модель файла</param>
        /// <returns>Имя файла</returns>
        public static async Task<string> MoveUploadedFile(this IFormFile uploadedFile, string fileDirectory = "")
        {
            var defaultBasePath = AppSettings.Files.BasePath;

            // A non-empty fileDirectory becomes a subfolder of the base path; null or empty uses
            // the base path itself.
            var basePath = string.IsNullOrEmpty(fileDirectory)
                ? defaultBasePath
                : Path.Combine(defaultBasePath, fileDirectory);

            // Creates every missing folder of the path before the stream is opened.
            _checkDirectoryPathAndCreate(basePath);

            var fileExtension = Path.GetExtension(uploadedFile.FileName);
            // The stored name is the Unix time in milliseconds plus the original extension, e.g.
            // 1700000000000.pdf. Two uploads with the same extension in the same millisecond share
            // a name, and FileMode.Create replaces the existing file.
            var fileName = $"{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}{fileExtension}";

            var destinationPath = Path.Combine(basePath, fileName);

            using (var fileStream = new FileStream(destinationPath, FileMode.Create))
            {
                await uploadedFile.CopyToAsync(fileStream);
            }

            // The returned path is relative to BasePath and uses forward slashes, e.g.
            // "docs/<ms>.pdf". It is only the file name when fileDirectory is null or empty.
            return Path.Combine(fileDirectory ?? "", fileName).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// Удаление всех не существуемых изоброжений в ckeditor
        /// </summary>
        public static Task DeleteNotExistingImages(int objectId, string text, string type)
        {
            // Images are kept under BasePath/PublicPath/type/objectId; if that folder is missing
            // there is nothing to prune.
            var directory = Path.Combine(AppSettings.Files.BasePath, AppSettings.Files.PublicPath, type, objectId.ToString());
            if (!Directory.Exists(directory))
                return Task.CompletedTask;

            var fileNames = string.IsNullOrWhiteSpace(text)
                    ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    : Regex.Matches(text, @"https?://[^\s""]+")
              .Cast<Match>()
              .Select(m => Path.GetFileName(m.Value))
              .Where(f => !string.IsNullOrEmpty(f))
              .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Only files directly in the folder are checked; subfolders are not entered.
            foreach (var file in Directory.EnumerateFiles(directory))
            {
                var fileName = Path.GetFileName(file);
                if (!fileNames.Contains(fileName))
                {
                    // A failed delete is logged, and the loop continues with the next file.
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        CLogger.Error(ex, $"Ошибка при удалении файла {fileName}");
                    }
                }
            }

            // All work is done synchronously; the returned task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Проверка существует ли путь если нет то создавать его
        /// </summary>
        static void _checkDirectoryPathAndCreate(string path)
        {
            Console.WriteLine("_checkDirectoryPathAndCreate **********");
            Console.WriteLine(Path.AltDirectorySeparatorChar);
            Console.WriteLine(path);
            // Splits only on '/', then rebuilds the path one segment at a time and creates each
            // missing folder along the way.
            var paths = path.Split(Path.AltDirectorySeparatorChar);

            // Rooted at the separator, so a relative input such as files/docs is created as
            // /files/docs.
            var fullPath = Path.DirectorySeparatorChar.ToString();

            Console.WriteLine("PATHS ************************");

            foreach (var pathItem in paths)
            {
                if (!string.IsNullOrEmpty(pathItem))
                {
                    fullPath = Path.Combine(fullPath, pathItem);
                    try
                    {
                        if (!Directory.Exists(fullPath))
                            Directory.CreateDirectory(fullPath);

                        fullPath += $"{Path.DirectorySeparatorChar}";
                    }
                    catch (Exception ex)
                    {
                        // The message goes to the console and the exception is rethrown, ending at
                        // the first folder that cannot be created.
                        Console.WriteLine(ex.Message);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Looks in rootPath/FilesDirectory/fileDirectory for the first file whose name starts with
        /// fileName. It returns ApiHostName/fileDirectory/UploadedFile/realName with forward
        /// slashes, or an empty string when nothing matches.
        /// </summary>
        public static string CreatePublicStaticPath(string fileDirectory, string rootPath, string fileName)
        {
            try
            {
                var result = string.Empty;
                var path = string.Format(Path.Combine(AppSettings.Files.FilesDirectory, fileDirectory));

                var dirs = new DirectoryInfo(Path.Combine(rootPath, path));
                // The trailing wildcard matches any extension, so avatar finds avatar.png; if
                // several files match, which one comes first depends on the file system.
                var file = dirs?.GetFiles(fileName + "*")?.FirstOrDefault();

                if (file != null)
                {
                    var realFileName = file.Name;

                    result = Path.Combine(
                        Path.Combine(
                            string.Format(
                            Path.Combine(
                                AppSettings.Hosts.ApiHostName,
                                fileDirectory,
                                AppSettings.Files.UploadedFile),
                            realFileName)));
                    // Turns the backslashes that Path.Combine uses on Windows into slashes, so the
                    // result reads as a URL.
                    result = result.Replace("\\", "/");
                }
                return result;
            }
            catch
            {
                // A missing folder or any other error ends here and returns the same empty result
                // as no match.
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks if dir exists if not then create
        /// </summary>
        /// <param name="path"></param>
        public static void CheckOrCreateDirectory(string path)
        {
            // CreateDirectory also creates missing parent folders.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Makes targetDir a mirror of sourceDir: existing target content is removed, then every
        /// source file is copied to the same relative path. A missing source leaves the target
        /// untouched.
        /// </summary>
        public static void CopyAllFiles(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(sourceDir))
                return;

            if (Directory.Exists(targetDir))
            {
                DirectoryInfo targetDirInfo = new DirectoryInfo(targetDir);

                // удаляем все файлы
                foreach (FileInfo file in targetDirInfo.GetFiles("*", SearchOption.AllDirectories))
                {
                    // Deleting a read-only file throws, so the flag is cleared first.
                    file.IsReadOnly = false;
                    file.Delete();
                }

                // удаляем все директории
                foreach (DirectoryInfo dir in targetDirInfo.GetDirectories("*", SearchOption.TopDirectoryOnly))
                {
                    // Top-level subfolders are removed recursively; their files were already
                    // deleted above.
                    dir.Delete(true);
                }
            }

            // создаём целевую директорию заново
            Directory.CreateDirectory(targetDir);

            // Only files are enumerated, so empty source folders are not recreated in the target.
            foreach (string file in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                string relativePath = Path.GetRelativePath(sourceDir, file);
                string targetFile = Path.Combine(targetDir, relativePath);
                string targetFileDir = Path.GetDirectoryName(targetFile);

                if (!Directory.Exists(targetFileDir))
                    Directory.CreateDirectory(targetFileDir);

                File.Copy(file, targetFile, overwrite: true);
            }
        }

        /// <summary>
        /// Deep copy through a JSON round trip with default Newtonsoft settings: members Newtonsoft
        /// does not serialize come back with default values, and a reference loop makes
        /// serialization throw. A null source returns default.
        /// </summary>
        public static T Clone<T>(this T source)
        {
            if (source == null)
                return default;
            try
            {
                // Serialize to JSON and deserialize
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Глубокое копирование для Entity (сбрасывает ID)
        /// </summary>
        public static T CloneEntity<T>(this T source) where T : BaseEntityModel
        {
            if (source == null)
                return default;

            // Same round trip as Clone; ResetIds then sets Id to zero throughout the copy, so it
            // carries none of the source graph's Ids.
            var json = JsonConvert.SerializeObject(source);
            var clone = JsonConvert.DeserializeObject<T>(json);

            ResetIds(clone);

            return clone;
        }

        /// <summary>
        /// Walks the graph through public readable properties, setting Id to zero on each
        /// BaseEntityModel and descending into collection items and reference-type values.
        /// </summary>
        private static void ResetIds(object obj)
        {
            if (obj == null)
                return;

            var type = obj.GetType();

            // Обнуляем Id в текущем объекте, если присутствует
            if (typeof(BaseEntityModel).IsAssignableFrom(type))
            {
                // The value passed is a boxed int 0, so Id is expected to be an int property.
                var idProp = type.GetProperty("Id");
                idProp?.SetValue(obj, 0);
            }

            // Рекурсивно обходим все свойства
            foreach (var prop in type.GetProperties())
            {
                // Indexers such as List<T>.Item cannot be read without an index.
                if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                    continue;

                var value = prop.GetValue(obj);

                if (value == null)
                    continue;

                // Если коллекция, перебираем элементы
                if (value is System.Collections.IEnumerable enumerable && !(value is string))
                {
                    // Any collection, arrays of value types included, so an array is never walked
                    // as an object (its SyncRoot is the array itself).
                    foreach (var item in enumerable)
                    {
                        ResetIds(item);
                    }
                }
                // Если это не "простое" значение, рекурсивно обрабатываем
                else if (!prop.PropertyType.IsPrimitive &&
                         prop.PropertyType != typeof(string) &&
                         !prop.PropertyType.IsEnum &&
                         !prop.PropertyType.IsValueType)
                {
                    // The test uses the declared property type, so a struct property is not
                    // entered and any Id inside it stays as is.
                    ResetIds(value);
                }
            }
        }

        public static string NormalizePath(this string input)
        {
            string scheme = "";
            string rest = input;

            if (input.StartsWith("http://"))
            {
                scheme = "http://";
                rest = input.Substring(7);
            }
            else if (input.StartsWith("https://"))
            {
                scheme = "https://";
                rest = input.Substring(8);
            }

            // Заменяем все последовательности / или \ в rest на одиночный /
            rest = Regex.Replace(rest, @"[\\/]+", "/");

            return scheme + rest;
        }
    }
}
