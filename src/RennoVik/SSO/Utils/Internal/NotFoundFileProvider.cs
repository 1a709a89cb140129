/*
 * Answers every file lookup with an EmptyFile, so any path looks like an existing empty file.
 * Directory listings throw, and watching never signals a change.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using System;

namespace RennoVik.SSO.Utils.Internal
{
    public class NotFoundFileProvider : IFileProvider
    {
        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            throw new NotSupportedException();
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            return new EmptyFile();
        }

        public IChangeToken Watch(string filter)
        {
            return NullChangeToken.Singleton;
        }
    }
}
