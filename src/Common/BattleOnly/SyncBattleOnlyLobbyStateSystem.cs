/*
 * Builds and sends the lobby-state payload on the server. Initialize subscribes to executed
 * responses, and each RequestBattleOnlyLobbyStateSyncCommand response adds its client to a pending
 * list. Unless a compression is already running, it also starts a coroutine that serializes the
 * lobby to JSON, waits for asynchronous compression and splits the result into 8192-byte chunks.
 * Those chunks go out as numbered SyncBattleOnlyLobbyStateCommand responses to every client
 * pending at that moment. Dispose removes the subscription.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.BattleOnly
{
    public class SyncBattleOnlyLobbyStateSystem : IInitializable, IDisposable
    {
        private IServerBattleOnlyLobbyFacade _adventureFacade;
        private ICompressionUtility _compressionUtility;
        private IServerCommandProcessor _commandProcessor;
        private IAsyncTaskProcessor _taskProcessor;
        
        /// <summary>
        /// True while a serialize-and-compress coroutine is running; it ensures only one payload is
        /// built at a time.
        /// </summary>
        bool _isCompressing = false;
        
        /// <summary>
        /// Clients that request a sync while a compression is running are added here and receive
        /// the same payload when it finishes.
        /// </summary>
        List<int> _clientsToSync = new List<int>();

        [Inject]
        public SyncBattleOnlyLobbyStateSystem(
            IServerBattleOnlyLobbyFacade adventureFacade,
            [Inject(Id = "Fast")] ICompressionUtility compressionUtility,
            IServerCommandProcessor commandProcessor, 
            IAsyncTaskProcessor taskProcessor)
        {
            _adventureFacade = adventureFacade;
            _compressionUtility = compressionUtility;
            _commandProcessor = commandProcessor;
            _taskProcessor = taskProcessor;
        }

        public void Initialize()
        {
            _commandProcessor.OnResponseExecuted += HandleResponseExecuted;
        }

        public void Dispose()
        {
            _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
        }

        private void HandleResponseExecuted(ICommandResponse r)
        {
            if (r is RequestBattleOnlyLobbyStateSyncCommand.Response sync)
            {
                HandleSyncRequest(sync);
            }
        }

        private void HandleSyncRequest(RequestBattleOnlyLobbyStateSyncCommand.Response syncRequestResponse)
        {
            _clientsToSync.Add(syncRequestResponse.ClientToSync);
            
            // A request that arrives mid-compression is only queued; the running coroutine's
            // callback also sends to that client.
            if (_isCompressing)
                return;
            
            _isCompressing = true;
            
            _taskProcessor.Process(SerializeAndCompressState(lobbyStateData =>
            {
                // The flag is cleared first, then the pending clients are copied into the send and
                // the list is emptied.
                _isCompressing = false;
                
                SendBattleOnlyLobbyState(lobbyStateData, _clientsToSync.ToArray());
                _clientsToSync.Clear();
            }));
        }

        private void SendBattleOnlyLobbyState(IList<byte[]> lobbyStateData, int[] clients)
        {
            if (clients == null || clients.Length == 0)
                return;

            // Parts are numbered from 1 to match the client executor, which resets on part 1 and
            // decompresses when CurrentPart equals TotalParts; three chunks go out as 1/3, 2/3 and
            // 3/3.
            for (int i = 1; i <= lobbyStateData.Count; i++)
            {
                _commandProcessor.ProcessServerResponse(
                    new SyncBattleOnlyLobbyStateCommand.Response(
                        i,
                        lobbyStateData.Count,
                        lobbyStateData[i - 1]), ResponseProcessType.SyncLocal, clients);
            }
        }

        private IEnumerator SerializeAndCompressState(Action<IList<byte[]>> completionCallback)
        {
            var json = _adventureFacade.Serialize();
            yield return null;
            
            var compressionAsync = _compressionUtility.CompressAsync(json);
            
            // Polls once per frame until the asynchronous compression completes.
            while (!compressionAsync.IsCompleted)
            {
                yield return null;
            }

            // The payload is cut into 8192-byte chunks, each sent as its own response.
            var chunkedData = compressionAsync.Result.SplitIntoChunks(8192);
            
            completionCallback.SafeInvoke(chunkedData);
        }
    }
}
