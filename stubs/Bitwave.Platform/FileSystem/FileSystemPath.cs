// Stand-in for the platform layer's storage path: a path relative to the user's storage (or an absolute path).
using System;

namespace Bitwave.Platform
{
    public sealed class FileSystemPath : IEquatable<FileSystemPath>
    {
        public FileSystemPath(string path, FileAccess access = FileAccess.ReadWrite)
        {
            Path = (path ?? string.Empty).Replace('\\', '/');
            Access = access;
        }

        public string Path { get; }

        public FileAccess Access { get; }

        /// <summary>A path inside the storage of the signed-in (local) user.</summary>
        public static FileSystemPath ForPrimaryUser(string relativePath, FileAccess access = FileAccess.ReadWrite)
        {
            return new FileSystemPath(relativePath, access);
        }

        public bool Equals(FileSystemPath other)
        {
            return other is not null && string.Equals(Path, other.Path, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileSystemPath);
        }

        public override int GetHashCode()
        {
            return Path.GetHashCode();
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
