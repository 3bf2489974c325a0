// Stand-in for the platform layer's file storage: read, write, list and delete files of the user's storage.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Bitwave.Platform
{
    public interface IFileSystemManager
    {
        UniTask<bool> Exists(FileSystemPath path, CancellationToken cancellationToken = default);

        bool TryGetFileSystemPath(string absolutePath, out FileSystemPath path);

        UniTask<byte[]> LoadBytes(FileSystemPath path, CancellationToken cancellationToken = default);

        UniTask WriteBytes(FileSystemPath path, byte[] bytes, CancellationToken cancellationToken = default);

        UniTask<string> LoadText(FileSystemPath path, Encoding encoding = null, CancellationToken cancellationToken = default);

        UniTask WriteText(FileSystemPath path, string text, Encoding encoding = null, CancellationToken cancellationToken = default);

        UniTask GetFiles(FileSystemPath path, List<FileSystemPath> results, string searchPattern, SearchOption searchOption, CancellationToken cancellationToken = default);

        UniTask<string> ResolvePath(FileSystemPath path, CancellationToken cancellationToken = default);

        UniTask<bool> Delete(FileSystemPath path, CancellationToken cancellationToken = default);
    }
}
