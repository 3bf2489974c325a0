using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using Newtonsoft.Json;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Stores a file as the JSON object {"Metadata": ..., "File": ...}, either GZip-compressed
    /// (Save) or as plain text (SaveUncompressed); loading accepts both.
    /// </summary>
    public class LocalFileSerializer : ILocalFileSerializer
    {
        /// <summary>Body and metadata of a stored file; either may be null.</summary>
        public class FileContainer
        {
            public string Metadata;
            public string File;
        }

        private readonly IFileSystemManager _fileSystemManager;
        private readonly IJsonSerializer _jsonSerializer;

        public LocalFileSerializer(IFileSystemManager fileSystemManager, IJsonSerializer jsonSerializer)
        {
            _fileSystemManager = fileSystemManager;
            _jsonSerializer = jsonSerializer;
        }

        public UniTask Save(string file, string folder, string name, string extension, string metadata = null, CancellationToken cancellationToken = default)
        {
            // Compressed through SerializeAsByteArray; SaveUncompressed writes the same JSON
            // without compression.
            return _fileSystemManager.WriteBytes(GetPath(folder, name, extension), SerializeAsByteArray(file, metadata), cancellationToken);
        }

        public UniTask SaveUncompressed(string file, string folder, string name, string extension, string metadata = null, CancellationToken cancellationToken = default)
        {
            return _fileSystemManager.WriteBytes(GetPath(folder, name, extension), Encoding.UTF8.GetBytes(ToContainerJson(file, metadata)), cancellationToken);
        }

        public async UniTask<T> Load<T>(string folder, string name, string extension, CancellationToken cancellationToken = default)
        {
            var path = GetPath(folder, name, extension);
            if (!await _fileSystemManager.Exists(path, cancellationToken))
            {
                // A missing file gives default (null for reference types) rather than an error.
                return default;
            }

            var container = await LoadRaw(path, cancellationToken);
            // A container without a File body also gives default.
            return container.File == null ? default : _jsonSerializer.FromJson<T>(container.File);
        }

        public async UniTask<FileContainer> LoadRaw(FileSystemPath path, CancellationToken cancellationToken = default)
        {
            var bytes = await _fileSystemManager.LoadBytes(path, cancellationToken);
            // 0x1f 0x8b is the GZip header; plain JSON starts with '{', so uncompressed files skip
            // decompression.
            if (bytes.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
            {
                bytes = bytes.Decompress();
            }

            try
            {
                // A JSON text of "null" deserializes to null; an empty container is returned
                // instead, so callers see null fields, never a null container.
                return JsonConvert.DeserializeObject<FileContainer>(Encoding.UTF8.GetString(bytes)) ?? new FileContainer();
            }
            catch (JsonException exception)
            {
                // Only JSON errors become ContentCorrupted, with the path added; a decompression
                // failure above is thrown as it is.
                throw new PlatformErrorException(new PlatformError(FileSystemErrorCode.ContentCorrupted, $"{path}: {exception.Message}"));
            }
        }

        public UniTask<bool> Exists(string folder, string name, string extension, CancellationToken cancellationToken = default)
        {
            return _fileSystemManager.Exists(GetPath(folder, name, extension), cancellationToken);
        }

        public UniTask<bool> Delete(string folder, string name, string extension, CancellationToken cancellationToken = default)
        {
            return _fileSystemManager.Delete(GetPath(folder, name, extension), cancellationToken);
        }

        public async UniTask List(string folder, List<FileSystemPath> results, string extension, CancellationToken cancellationToken = default)
        {
            var folderPath = FileSystemPath.ForPrimaryUser(folder);
            if (!await _fileSystemManager.Exists(folderPath, cancellationToken))
            {
                // A missing folder leaves results unchanged and is not an error.
                return;
            }

            // Only the folder's top level is searched, never subfolders.
            await _fileSystemManager.GetFiles(folderPath, results, $"*.{extension}", SearchOption.TopDirectoryOnly, cancellationToken);
        }

        public async UniTask<FileInfo> GetFileInfo(FileSystemPath path, CancellationToken cancellationToken = default)
        {
            var fullPath = await _fileSystemManager.ResolvePath(path, cancellationToken);
            var info = new FileInfo(fullPath);
            // A path that resolves but has no file throws DoesNotExist rather than returning an
            // empty info.
            if (!info.Exists)
            {
                throw new PlatformErrorException(new PlatformError(FileSystemErrorCode.DoesNotExist, $"{path} does not exist"));
            }

            return info;
        }

        public byte[] SerializeAsByteArray(string file, string metadata)
        {
            return Encoding.UTF8.GetBytes(ToContainerJson(file, metadata)).Compress();
        }

        private static string ToContainerJson(string file, string metadata)
        {
            return JsonConvert.SerializeObject(new FileContainer { Metadata = metadata, File = file });
        }

        private static FileSystemPath GetPath(string folder, string name, string extension)
        {
            // Only the name is checked; e.g. folder "Saves", name "a", extension "sav" gives
            // "Saves/a.sav" for the primary user.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A file needs a name", nameof(name));
            }

            return FileSystemPath.ForPrimaryUser($"{folder}/{name}.{extension}");
        }
    }
}
