/*
 * Saves and restores battle snapshots on the primary user's file system. On saving, the current
 * server battle state is serialized and compressed, then written to a numbered slot or a quicksave
 * slot. On loading, a slot's bytes are read and decompressed, then parsed from JSON into a
 * BattleState. A scene-loader async operation then starts the battle from that state. Every public
 * entry point starts its async work with Forget, so callers never wait for the file operation to
 * finish.
 */
using System.IO;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Battle.States;

namespace SongsOfConquest.Common.Battle.Debugging
{
    public class BattleStateDebugger
    {
        private const string Folder = "BattleState";
        private const string StateQuicksaveFileIdentifier = "quicksave";
        private const string StateFileName = "debug";
        private const string StateFileSuffix = "battlestate";

        /// <summary>
        /// Fields are filled by Zenject field injection, so this class must be created through a
        /// container rather than with new.
        /// </summary>
        [Inject] private readonly IGame _game;
        [Inject] private readonly IFileSystemManager _fileSystemManager;
        [Inject] private readonly ICompressionUtility _compressionUtility;
        [Inject] private readonly IJsonSerializer _jsonSerializer;
        [Inject] private readonly ISceneLoader _sceneLoader;

        public void Save(uint index)
        {
            // The state is serialized and compressed synchronously before the write starts, so the
            // snapshot reflects the battle at the moment of the call.
            SaveBytesAsState(SerializeCurrentState(), index).Forget();
        }

        public void Quicksave()
        {
            SaveBytesAsState(SerializeCurrentState(), StateQuicksaveFileIdentifier).Forget();
        }

        public void Load(uint index)
        {
            LoadBattle(GeneratePath(index)).Forget();
        }

        public void Quickload()
        {
            LoadBattle(GeneratePath(StateQuicksaveFileIdentifier)).Forget();
        }

        private async UniTask LoadBattle(FileSystemPath path)
        {
            var state = await DeserializeState(path);

            // The operation is bound with its interfaces as a single instance, so the scene loader
            // can resolve it as an async operation that already receives the loaded state through
            // Settings.
            _sceneLoader.StartAsyncOperation(container =>
            {
                container.Bind<AOLoadBattleFromPredefinedState.Settings>()
                    .FromInstance(new AOLoadBattleFromPredefinedState.Settings
                    {
                        State = state
                    });

                container.Bind<IGame>().FromInstance(_game);

                container.BindInterfacesAndSelfTo<AOLoadBattleFromPredefinedState>()
                    .AsSingle();
            });
        }

        private async UniTask<BattleState> DeserializeState(FileSystemPath path)
        {
            var bytes = await _fileSystemManager.LoadBytes(path);
            // Loading reverses saving: the decompressed data is parsed as BattleState JSON, so it
            // only works for files written from the server facade's Serialize output.
            var json = _compressionUtility.Decompress(bytes);

            return _jsonSerializer.FromJson<BattleState>(json);
        }

        private UniTask SaveBytesAsState(byte[] bytes, uint identifier)
        {
            return SaveBytesAsState(bytes, identifier.ToString());
        }

        private async UniTask SaveBytesAsState(byte[] bytes, string identifier)
        {
            var path = GeneratePath(identifier);

            await _fileSystemManager.WriteBytes(path, bytes);
        }

        private byte[] SerializeCurrentState()
        {
            var battleFacade = _game.server.Context.GetInstance<IServerBattleFacade>();
            var state = battleFacade.Serialize();

            return _compressionUtility.Compress(state);
        }

        private FileSystemPath GeneratePath(uint identifier)
        {
            return GeneratePath(identifier.ToString());
        }

        private FileSystemPath GeneratePath(string identifier)
        {
            // Slot 3 becomes BattleState/debug_3.battlestate, and Quicksave uses
            // BattleState/debug_quicksave.battlestate, both under the primary user's storage.
            return FileSystemPath.ForPrimaryUser(Path.Combine(Folder, $"{StateFileName}_{identifier}.{StateFileSuffix}"));
        }
    }
}
