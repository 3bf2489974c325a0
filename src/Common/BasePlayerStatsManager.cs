/*
 * Keeps one in-memory PlayerStats object and moves it to and from a per-user file as UTF-8 JSON
 * passed through a reversible byte transform. Zenject's Initialize starts the first load, and
 * SaveToDisk writes the file when called. The _loadAsync and _saveAsync handles keep the work in
 * order: a second load or save requested while one is running gets the running handle back, and a
 * load requested during a save is chained to start after that save. A load replaces the _stats
 * object instead of filling it, so readers should fetch Stats again after OnLoadedFromDisk.
 */
#nullable enable
using System;
using System.Text;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    public class BasePlayerStatsManager : IPlayerStatsReader, IPlayerStatsWriter, IInitializable
    {
        private readonly IJsonSerializer _jsonSerializer;
        private readonly IFileSystemManager _fileSystemManager;

        private PlayerStats _stats;
        private Async _loadAsync;
        private Async _saveAsync;

        public System.Action? OnLoadedFromDisk { get; set; }

        public BasePlayerStatsManager
        (
            IJsonSerializer jsonSerializer, IFileSystemManager fileSystemManager
        )
        {
            _jsonSerializer = jsonSerializer;
            _fileSystemManager = fileSystemManager;
            // Both handles start completed so the first LoadFromDisk and SaveToDisk calls pass
            // their in-progress checks.
            _loadAsync = Async.MakePrecompleted();
            _saveAsync = Async.MakePrecompleted();
            // These empty stats are used until a load finishes, and they stay in place if no file
            // exists.
            _stats = new PlayerStats();
        }

        public void Initialize() { LoadFromDisk(); }

        public IPlayerStats ReadonlyStats => _stats;
        public PlayerStats Stats => _stats;

        private Async LoadFromDisk()
        {
            if (!_loadAsync.IsCompleted)
            {
                Debug.LogWarning("Trying to load player stats from disc while a previous load is still ongoing");
                return _loadAsync;
            }

            if (!_saveAsync.IsCompleted)
            {
                Debug.LogWarning("Trying to load player stats from disc while a save is ongoing");
                _loadAsync = new Async();
                // The load waits for the save to finish so it reads the file that the save wrote;
                // the returned handle completes only after that load ends.
                _saveAsync.Wait(() => Async.FromUniTask(LoadFromDiskTask).Wait(() => { _loadAsync.Complete(); }));
                return _loadAsync;
            }

            _loadAsync = Async.FromUniTask(LoadFromDiskTask);
            return _loadAsync;
        }

        private async UniTask LoadFromDiskTask()
        {
            try
            {
                // This path must match the one in SaveToDisk, and both resolve under the primary
                // user's storage.
                var filePath = FileSystemPath.ForPrimaryUser(System.IO.Path.Join("Misc", "sts.lvp"));
                var fileExists = await _fileSystemManager.Exists(filePath);
                if (!fileExists)
                {
                    Debug.Log("No player stats file found");
                    // Returning here skips the OnLoadedFromDisk call at the end, and _stats keeps
                    // whatever object it already held.
                    return;
                }

                var bytes = await _fileSystemManager.LoadBytes(filePath);
                // An empty file, like a null deserialization result below, falls to the catch,
                // which swaps in fresh stats and still fires OnLoadedFromDisk.
                if (bytes.Length == 0) throw new Exception("Player stats file was empty");
                bytes = Deobfuscate(bytes);
                var json = System.Text.Encoding.UTF8.GetString(bytes);
                _stats = _jsonSerializer.FromJson<PlayerStats>(json)!;
                if (_stats == null) throw new Exception("Player stats deserialization returned null");
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception when trying to load player stats file: {e.Message}. Creating new stats object.");
                _stats = new PlayerStats();
            }

            OnLoadedFromDisk.SafeInvoke();
        }

        public Async SaveToDisk()
        {
            if (!_saveAsync.IsCompleted)
            {
                Debug.LogWarning("Trying to save player stats to disc while a save is already ongoing");
                // The running save keeps the bytes it captured when it began, so changes made
                // since then are not written by this call.
                return _saveAsync;
            }

            try
            {
                // Serialization runs synchronously here, so the write uses a snapshot of _stats at
                // call time. Exceptions thrown before the write starts are logged and reported as
                // an already completed handle.
                var json = _jsonSerializer.ToJson(_stats);
                var bytes = PatheticObfuscate(Encoding.UTF8.GetBytes(json));
                _saveAsync = Async.FromUniTask(_fileSystemManager.WriteBytes(FileSystemPath.ForPrimaryUser(System.IO.Path.Join("Misc", "sts.lvp")),
                    bytes));
                return _saveAsync;
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception when trying to save player stats file: {e.Message}");
                return Async.MakePrecompleted();
            }
        }

        private static byte[] PatheticObfuscate(byte[] bytes)
        {
            byte[] result = new byte[bytes.Length];
            int endOffset = bytes.Length % 2 == 0 ? 0 : 1; // to hell with odd numbers
            for (int i = 0; i < bytes.Length; i++)
            {
                int offset = (i % 3) switch
                {
                    0 => 55,
                    1 => 16,
                    2 => 34,
                    _ => throw new ArgumentOutOfRangeException()
                };
                int index = i % 2 == 0 ? i : bytes.Length - i - endOffset; // flip bytes as well
                result[index] = (byte)((bytes[i] + offset) % 256);
            }

            return result;
        }

        private static byte[] Deobfuscate(byte[] bytes)
        {
            byte[] result = new byte[bytes.Length];
            int endOffset = bytes.Length % 2 == 0 ? 0 : 1; // to hell with odd numbers
            for (int i = 0; i < bytes.Length; i++)
            {
                int index = i % 2 == 0 ? i : bytes.Length - i - endOffset; // flip bytes as well
                int offset = (index % 3) switch
                {
                    0 => 55,
                    1 => 16,
                    2 => 34,
                    _ => throw new ArgumentOutOfRangeException()
                };
                result[index] = (byte)((bytes[i] - offset) % 255);
            }

            return result;
        }
    }
}
