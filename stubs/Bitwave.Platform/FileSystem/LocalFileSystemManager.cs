// Stand-in for the platform layer's local-disk file storage: the user's files live under a folder on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Bitwave.Platform
{
    public class LocalFileSystemManager : IFileSystemManager
    {
        private readonly string _root;

        public LocalFileSystemManager() : this(Application.persistentDataPath)
        {
        }

        public LocalFileSystemManager(string rootFolder)
        {
            _root = System.IO.Path.GetFullPath(rootFolder);
        }

        public async UniTask<bool> Exists(FileSystemPath path, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var full = Resolve(path);
            return File.Exists(full) || Directory.Exists(full);
        }

        /// <summary>Paths under the storage folder become relative; other absolute paths are kept as they are.</summary>
        public bool TryGetFileSystemPath(string absolutePath, out FileSystemPath path)
        {
            path = null;
            if (string.IsNullOrEmpty(absolutePath))
            {
                return false;
            }
            var full = System.IO.Path.GetFullPath(absolutePath);
            var relative = System.IO.Path.GetRelativePath(_root, full);
            path = relative.StartsWith("..", StringComparison.Ordinal) || System.IO.Path.IsPathRooted(relative)
                ? new FileSystemPath(full)
                : new FileSystemPath(relative);
            return true;
        }

        public async UniTask<byte[]> LoadBytes(FileSystemPath path, CancellationToken cancellationToken = default)
        {
            var full = RequireFile(path);
            return await File.ReadAllBytesAsync(full, cancellationToken);
        }

        public async UniTask WriteBytes(FileSystemPath path, byte[] bytes, CancellationToken cancellationToken = default)
        {
            var full = PrepareWrite(path);
            await File.WriteAllBytesAsync(full, bytes, cancellationToken);
        }

        public async UniTask<string> LoadText(FileSystemPath path, Encoding encoding = null, CancellationToken cancellationToken = default)
        {
            var full = RequireFile(path);
            return await File.ReadAllTextAsync(full, encoding ?? PlatformConstants.DEFAULT_ENCODING, cancellationToken);
        }

        public async UniTask WriteText(FileSystemPath path, string text, Encoding encoding = null, CancellationToken cancellationToken = default)
        {
            var full = PrepareWrite(path);
            await File.WriteAllTextAsync(full, text, encoding ?? PlatformConstants.DEFAULT_ENCODING, cancellationToken);
        }

        public async UniTask GetFiles(FileSystemPath path, List<FileSystemPath> results, string searchPattern, SearchOption searchOption, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var full = Resolve(path);
            if (!Directory.Exists(full))
            {
                throw new PlatformErrorException(new PlatformError(FileSystemErrorCode.DoesNotExist, path.Path));
            }
            var files = Directory.GetFiles(full, searchPattern, searchOption);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                TryGetFileSystemPath(file, out var filePath);
                results.Add(filePath);
            }
        }

        public async UniTask<string> ResolvePath(FileSystemPath path, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Resolve(path);
        }

        public async UniTask<bool> Delete(FileSystemPath path, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var full = Resolve(path);
            if (File.Exists(full))
            {
                File.Delete(full);
                return true;
            }
            if (Directory.Exists(full))
            {
                Directory.Delete(full, true);
                return true;
            }
            return false;
        }

        private string Resolve(FileSystemPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            return System.IO.Path.IsPathRooted(path.Path) ? path.Path : System.IO.Path.GetFullPath(System.IO.Path.Combine(_root, path.Path));
        }

        private string RequireFile(FileSystemPath path)
        {
            var full = Resolve(path);
            if (!File.Exists(full))
            {
                throw new PlatformErrorException(new PlatformError(FileSystemErrorCode.DoesNotExist, path.Path));
            }
            return full;
        }

        private string PrepareWrite(FileSystemPath path)
        {
            var full = Resolve(path);
            var folder = System.IO.Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return full;
        }
    }
}
