/*
 * Sends the serialized adventure state and the bacteria modifiers to clients once they ask to
 * sync, then tracks when clients report the sync complete. A normal request adds its client to the
 * facade's ready set and to a static pending list. Until the ready count reaches the client count,
 * only a local waiting response is raised, while a forced resync sends to its one client at once.
 * Serialization and compression run as coroutines on the async task processor, and their callbacks
 * are chained so the state exists before the modifiers are built. When the completed count equals
 * the client count, an all-clients-complete response is raised and commanders are checked for
 * triggers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Server.Adventure
{
    public class SyncAdventureStateReactiveSystem : AbstractReactiveSystem
    {
        private IServerAdventureFacade _adventureFacade;
        private IBacteriaSystem _bacteriaSystem;
        /// <summary>
        /// Injected under the "Fast" Zenject id, so the binding registered with that id does all
        /// compression here.
        /// </summary>
        private ICompressionUtility _compressionUtility;
        private IServerCommandProcessor _commandProcessor;
        private IAsyncTaskProcessor _taskProcessor;
        private IJsonSerializer _jsonSerializer;
        private ILocalizationHandler _localizationHandler;
        private ITriggerSystem _triggerSystem;
        
        /// <summary>
        /// This list is never cleared; only the completion that brings it to the client count
        /// fires, so a later one, such as a forced resync's, fires nothing.
        /// </summary>
        private List<int> _clientsCompleted = new List<int>();
        
        public SyncAdventureStateReactiveSystem(IServerAdventureFacade adventureFacade, IBacteriaSystem bacteriaSystem,
            [Zenject.Inject(Id = "Fast")] ICompressionUtility compressionUtility,
            IServerCommandProcessor commandProcessor, IAsyncTaskProcessor taskProcessor, 
            IJsonSerializer jsonSerializer, ILocalizationHandler localizationHandler, 
            ITriggerSystem triggerSystem)
        {
            _adventureFacade = adventureFacade;
            _bacteriaSystem = bacteriaSystem;
            _compressionUtility = compressionUtility;
            _commandProcessor = commandProcessor;
            _taskProcessor = taskProcessor;

            _jsonSerializer = jsonSerializer;
            _localizationHandler = localizationHandler;
            _triggerSystem = triggerSystem;
        }

        public override void HandleResponseExecuted(ICommandResponse r)
        {
            if (r is RequestAdventureStateSyncCommand.Response requestAdventureStateSyncResponse)
            {
                HandleSyncRequest(requestAdventureStateSyncResponse);
            }
            else if (r is SyncAdventureStateCompleteCommand.Response syncAdventureStateCompleteResponse)
            {
                HandleClientSyncComplete(syncAdventureStateCompleteResponse.ClientToSync);
            }
        }

        private void HandleSyncRequest(RequestAdventureStateSyncCommand.Response syncRequestResponse)
        {
            if (syncRequestResponse.IsForceResync)
            {
                // A forced resync passes a fresh one-element list and skips the ready count,
                // leaving the pending list of the normal sync untouched.
                PrepareAdventureStateSync(true, new List<int> { syncRequestResponse.ClientToSync });
            }
            else
            {
                // The facade's ready set is what gets counted against the client count. The static
                // list holds the clients this sync will be sent to.
                _adventureFacade.ClientsReadyToSync.Add(syncRequestResponse.ClientToSync);
                _clientsToSync.Add(syncRequestResponse.ClientToSync);
                PrepareAdventureStateSync(false, _clientsToSync);
            }
        }

        private void PrepareAdventureStateSync(bool isForced, List<int> clientsToSync)
        {
            // With two clients, the first normal request finds one of two ready and only raises
            // the waiting response. The second makes it two of two and starts the sync for both.
            if (_adventureFacade.ClientsReadyToSync.Count >= _adventureFacade.ClientCount || isForced)
            {
                // Clients are marked as synchronizing before any state is serialized.
                _commandProcessor.ProcessServerResponse(new ChangeClientSyncStateCommand.Response(clientsToSync, ClientSyncStateType.Synchronizing));

                _taskProcessor.Process(SerializeAndCompressState(compressionResult =>
                {
                    // Master clients receive the state as soon as it is compressed, before the
                    // modifiers are serialized. The other clients get both only after the
                    // modifiers are ready.
                    SendAdventureState(compressionResult, clientsToSync.Where(x=>_adventureFacade.Teams.IsMasterClient(x)).ToArray(), 
                        _localizationHandler.GetText(_adventureFacade.Level.GetMap().Metadata.Name));
                    
                    // The modifier coroutine is started from inside the state callback, so it only
                    // begins once the compressed state exists.
                    _taskProcessor.Process(SerializeAndCompressModifiers(bacteriaModifierData =>
                    {
                        // A null modifier result throws inside the callback before any further
                        // message is sent.
                        if(bacteriaModifierData == null)
                            throw new Exception($"SerializeAndCompressModifiers returned a {nameof(bacteriaModifierData)} that was null!");
                        
                        SendBacteriaModifiersState(bacteriaModifierData, clientsToSync.Where(x => _adventureFacade.Teams.IsMasterClient(x)).ToArray());
                        SendAdventureState(compressionResult, clientsToSync.Where(x=>!_adventureFacade.Teams.IsMasterClient(x)).ToArray(),
                            _localizationHandler.GetText(_adventureFacade.Level.GetMap().Metadata.Name));
                        SendBacteriaModifiersState(bacteriaModifierData, clientsToSync.Where(x => !_adventureFacade.Teams.IsMasterClient(x)).ToArray());

                        // ToList gives the response its own copy, since the list is cleared on the
                        // next line. For a normal sync that clear empties the static pending list
                        // for the next round.
                        _commandProcessor.ProcessServerResponse(new ChangeClientSyncStateCommand.Response(clientsToSync.ToList(), ClientSyncStateType.Synchronized));
                        clientsToSync.Clear();
                    }));
                }));
            }
            else
            {
                // Processed locally with the current ready count and the total, for example 1 of
                // 2.
                _commandProcessor.ProcessServerResponse(new WaitingForAdventureClientCommand.Response(_adventureFacade.ClientsReadyToSync.Count,
                    _adventureFacade.ClientCount), ResponseProcessType.Local);
            }
        }

        private void SendAdventureState(StateCompressionResult compressionResult, int[] clients, string levelName)
        {
            // A null or empty client array sends nothing. This happens when the clients being
            // synced include no master client, or no non-master client.
            if (clients == null || clients.Length == 0)
                return;
            
            if (compressionResult.IsCompressed)
            {
                // Chunks go out as numbered pieces. With three chunks the responses carry indices
                // 1, 2 and 3, each with the total 3 and the chunk at index minus one.
                for (var index = 1; index <= compressionResult.CompressedBytes.Count; index++)
                {
                    _commandProcessor.ProcessServerResponse(
                        new SyncAdventureStateCommand.Response(index, 
                            compressionResult.CompressedBytes.Count,
                            compressionResult.CompressedBytes[index - 1], 
                            levelName,
                            true, null),
                        ResponseProcessType.PerClient,
                        clients);
                }
            }
            else
            {
                // An uncompressed state goes as a single message numbered 0 of 1, carrying the
                // JSON text and no bytes.
                _commandProcessor.ProcessServerResponse(new SyncAdventureStateCommand.Response(0, 1, null, levelName, false, compressionResult.UncompressedJson),
                    ResponseProcessType.PerClient,
                    clients);
            }
        }

        private void SendBacteriaModifiersState(IList<byte[]> bacteriaModifierData, int[] clients)
        {
            if (clients == null || clients.Length == 0)
                return;
            
            // Modifier chunks use the same numbering: index from 1 to the chunk count, with the
            // chunk at index minus one.
            for (var index = 1; index <= bacteriaModifierData.Count; index++)
            {
                _commandProcessor.ProcessServerResponse(
                    new SyncInitialAdventureModifiersCommand.Response(index, 
                        bacteriaModifierData.Count, 
                        bacteriaModifierData[index - 1]),
                    ResponseProcessType.PerClient,
                    clients);
            }
        }

        private void HandleClientSyncComplete(int clientId)
        {
            _clientsCompleted.Add(clientId);

            // The all-complete response is raised before the commander triggers are checked.
            if (_clientsCompleted.Count == _adventureFacade.ClientCount)
            {
                _commandProcessor.ProcessServerResponse(new SyncAdventureStateAllClientsCompleteCommand.Response());
                CheckInitialCommanderTriggers();
            }
        }

        /// <summary>
        /// Each commander for which the trigger system reports a possible trigger gets a trigger
        /// request, with its current position passed as both positions.
        /// </summary>
        private void CheckInitialCommanderTriggers()
        {
            foreach (var commander in _adventureFacade.Commanders.All)
            {
                if (_triggerSystem.CanTrigger(commander.Id, commander.Position))
                {
                    _commandProcessor.ProcessServerRequest(_triggerSystem.CreateTriggerRequest(commander.Id, commander.Position, commander.Position));
                }
            }
        }

        /// <summary>
        /// Takes one of two forms: IsCompressed with CompressedBytes set, or UncompressedJson set.
        /// The other field is left null.
        /// </summary>
        public class StateCompressionResult
        {
            public bool IsCompressed;
            public IList<byte[]> CompressedBytes;
            public string UncompressedJson;
        }

        private IEnumerator SerializeAndCompressState(Action<StateCompressionResult> completionCallback)
        {
            // Only online games compress; other start modes send the JSON as it is.
            var compressionResult = new StateCompressionResult { IsCompressed = _adventureFacade.Level.StartInfo.Mode == AdventureGameMode.Online };
            // Serialization runs synchronously on the coroutine's first step, before any yield.
            var json = _adventureFacade.Serialize();

            if (!compressionResult.IsCompressed)
            {
                compressionResult.UncompressedJson = json;
                completionCallback.SafeInvoke(compressionResult);
            }
            else
            {
                // Yielding once puts the compression off to a later step. The loop then polls the
                // task on each step until it completes.
                yield return null;
                var compressionAsync = _compressionUtility.CompressAsync(json);

                while (!compressionAsync.IsCompleted)
                    yield return null;

                // The compressed bytes are split with a size argument of 8192, and
                // SendAdventureState numbers the resulting chunks.
                compressionResult.CompressedBytes = compressionAsync.Result.SplitIntoChunks(8192);

                completionCallback.SafeInvoke(compressionResult);
            }
        }

        /// <summary>
        /// Static, so this pending client list is shared by every instance of this system.
        /// </summary>
        private static List<int> _clientsToSync = new List<int>();
        
        private IEnumerator SerializeAndCompressModifiers(Action<IList<byte[]>> completionCallback)
        {
            // All modifiers from the bacteria system are wrapped and serialized to JSON, then
            // compressed whatever the game mode.
            var initialModifiers = new InitialSyncModifiers
            {
                AllModifiers = _bacteriaSystem.GetAllModifiers(),
            };
            
            var json = _jsonSerializer.ToJson(initialModifiers);
                
            yield return null;
            var compressionAsync = _compressionUtility.CompressAsync(json);

            while (!compressionAsync.IsCompleted)
                yield return null;

            // Split with the same 8192 size argument as the state, and the chunk list is handed
            // straight to the callback.
            var compressedContents = compressionAsync.Result.SplitIntoChunks(8192);

            completionCallback.SafeInvoke(compressedContents);
        }
    }
}
