/*
 * IFileInfo that always exists but holds nothing: zero length, no physical path, an empty read
 * stream, and a modified time equal to the moment it is read.
 */
using Microsoft.Extensions.FileProviders;
using System;
using System.IO;

namespace RennoVik.SSO.Utils.Internal
{
    public class EmptyFile : IFileInfo
    {
        public bool Exists => true;
        public bool IsDirectory => false;
        public DateTimeOffset LastModified => DateTimeOffset.Now;
        public long Length => buffer.Length;
        public string Name => "EmptyFile";
        public string PhysicalPath => null;
        private byte[] buffer = new byte[0];

        public Stream CreateReadStream()
        {
            return Stream.Null;
        }
    }
}
