using System.Collections.Generic;
using System.IO;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Files of the local user (saves, campaign progress, custom armies), stored as a text body
    /// with a metadata text under folder/name.extension in the user's storage.
    /// </summary>
    public interface ILocalFileSerializer
    {
        /// <summary>Writes the body and metadata compressed.</summary>
        UniTask Save(string file, string folder, string name, string extension, string metadata = null, CancellationToken cancellationToken = default);

        /// <summary>Writes the body and metadata as plain JSON text.</summary>
        UniTask SaveUncompressed(string file, string folder, string name, string extension, string metadata = null, CancellationToken cancellationToken = default);

        /// <summary>Reads the body of the file as JSON of the given type; null when the file is missing.</summary>
        UniTask<T> Load<T>(string folder, string name, string extension, CancellationToken cancellationToken = default);

        /// <summary>Reads body and metadata of a file, compressed or not.</summary>
        UniTask<LocalFileSerializer.FileContainer> LoadRaw(FileSystemPath path, CancellationToken cancellationToken = default);

        UniTask<bool> Exists(string folder, string name, string extension, CancellationToken cancellationToken = default);

        UniTask<bool> Delete(string folder, string name, string extension, CancellationToken cancellationToken = default);

        /// <summary>Adds the paths of the folder's files with the extension to the list.</summary>
        UniTask List(string folder, List<FileSystemPath> results, string extension, CancellationToken cancellationToken = default);

        /// <summary>Facts about a stored file; throws a DoesNotExist platform error when it is missing.</summary>
        UniTask<FileInfo> GetFileInfo(FileSystemPath path, CancellationToken cancellationToken = default);

        /// <summary>The bytes Save would write for the body and metadata.</summary>
        byte[] SerializeAsByteArray(string file, string metadata);
    }
}
