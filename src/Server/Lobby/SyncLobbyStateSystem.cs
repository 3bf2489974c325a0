/*
 * Answers lobby state sync requests by serializing the lobby facade and compressing the result in
 * steps run by the async task processor. The compressed bytes are then split into chunks, and each
 * chunk is broadcast to the waiting clients. Requests arriving while a job is running are queued
 * in _clientsToSync and served by that same job, so several clients can share one serialization.
 * The _isCompressing flag ensures that only the first request of a batch starts work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Lobby;
using Zenject;

namespace SongsOfConquest.Server.Lobby
{
    public class SyncLobbyStateSystem : IInitializable, IDisposable
    {
        private IServerLobbyFacade _adventureFacade;
        private ICompressionUtility _compressionUtility;
        private IServerCommandProcessor _commandProcessor;
        private IAsyncTaskProcessor _taskProcessor;

        private bool _isCompressing;
        /// <summary>
        /// Client ids waiting for the next send; a client asking twice is listed twice.
        /// </summary>
        private List<int> _clientsToSync = new();

        [Inject]
        public SyncLobbyStateSystem(IServerLobbyFacade adventureFacade,
            [Inject(Id = "Fast")] ICompressionUtility compressionUtility,
            IServerCommandProcessor commandProcessor, 
            IAsyncTaskProcessor taskProcessor
        )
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
            if(r is RequestLobbyStateSyncCommand.Response syncRequestResponse)
            {
                HandleSyncRequest(syncRequestResponse);
            }
        }

        private void HandleSyncRequest(RequestLobbyStateSyncCommand.Response syncRequestResponse)
        {
            _clientsToSync.Add(syncRequestResponse.ClientToSync);
            
            // A job is already running, so this client only joins the batch that job will send.
            if(_isCompressing)
                return;
            
            _isCompressing = true;
            _taskProcessor.Process(SerializeAndCompressState(lobbyStateData =>
            {
                // Clearing the flag and then emptying the list after sending lets the next request
                // start a fresh serialization.
                _isCompressing = false;
                SendLobbyState(lobbyStateData, _clientsToSync.ToArray());
                _clientsToSync.Clear();
            }));
        }

        private void SendLobbyState(IList<byte[]> lobbyStateData, int[] clients)
        {
            // A batch with no clients sends nothing.
            if(clients == null || clients.Length == 0)
                return;

            var dataChunkCount = lobbyStateData.Count;
            
            // Chunk indices are 1-based: for three chunks the responses carry (1,3), (2,3) and
            // (3,3), each taking its data from position index minus one.
            for (int dataChunkIndex = 1; dataChunkIndex <= dataChunkCount; dataChunkIndex++)
            {
                _commandProcessor.ProcessServerResponse(new SyncLobbyStateCommand.Response(dataChunkIndex, dataChunkCount, lobbyStateData[dataChunkIndex - 1])
                    , ResponseProcessType.BroadcastToClients
                    , clients);
            }
        }

        private IEnumerator SerializeAndCompressState(Action<IList<byte[]>> completionCallback)
        {
            // The state is captured here, at the first step; the single yield after it defers
            // compression to a later step.
            var json = _adventureFacade.Serialize();
            
            yield return null;

            var compressionAsync = _compressionUtility.CompressAsync(json);
            // Polled once per step until the compression task completes.
            while (!compressionAsync.IsCompleted)
                yield return null;
            
            // The number of pieces returned here becomes the chunk count each client receives.
            var chunks = compressionAsync.Result.SplitIntoChunks(8192);
            
            completionCallback.SafeInvoke(chunks);
        }
    }
}
