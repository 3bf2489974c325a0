/*
 * Saves the server's battle state to a fixed file in the primary user's storage, or replaces the
 * state with the one stored there. The validator accepts only requests created by the server. On
 * save, the builder serializes the facade's state to JSON, compresses it and writes the bytes. On
 * load, it reverses those steps into a BattleState and hands it to the facade. Both run with
 * Forget, so BuildResponse returns before the file work ends and adds no response. The executor
 * does nothing.
 */
using System;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class ForceBattleStateCommand : ICommandContainer
    {
        public enum HackMode
        {
            Load,
            Save
        }
        public class Request : ICommandRequest
        {
            public readonly HackMode Mode;
            
            public Request(HackMode mode)
            {
                Mode = mode;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // The result mirrors isServerCreatedRequest, so every client-created request
                // fails.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            private readonly IServerBattleFacade _battleFacade;
            [Inject] 
            private readonly ICompressionUtility _compressionUtility;
            [Inject] 
            private readonly IFileSystemManager _fileSystemManager;
            [Inject] 
            private readonly IJsonSerializer _jsonSerializer;
                
            /// <summary>
            /// Save and load share this one static path, so each save overwrites the last file and
            /// each load reads the most recent save.
            /// </summary>
            private static readonly FileSystemPath Path = FileSystemPath.ForPrimaryUser("BattleState/battlexma-xxx.battlestate", FileAccess.ReadWrite);

            protected override void BuildResponse(Request request, int clientID)
            {
                if (request.Mode == HackMode.Load)
                {
                    // Forget starts the task without awaiting it, so the state is replaced some
                    // time after BuildResponse returns.
                    LoadBattle().Forget();
                }
                else if (request.Mode == HackMode.Save)
                {
                    SaveBattle(_battleFacade.State).Forget();
                }
            }

            async UniTask LoadBattle()
            {
                var compressedBytes = await _fileSystemManager.LoadBytes(Path);
                var json = _compressionUtility.Decompress(compressedBytes);
                // Deserialized as the concrete BattleState, while saving takes the IBattleState
                // held by the facade.
                var battleState = _jsonSerializer.FromJson<BattleState>(json);
                _battleFacade.ReplaceState(battleState, true);
            }

            async UniTask SaveBattle(IBattleState state)
            {
                // Save runs serialize, compress, write. LoadBattle reads, decompresses and
                // deserializes in the reverse order.
                var json = _jsonSerializer.ToJson(state);
                var compressedBytes = _compressionUtility.Compress(json);
                await _fileSystemManager.WriteBytes(Path, compressedBytes);
            }

        }

        public class Response : ICommandResponse
        {
            public readonly HackMode Mode;

            public Response(HackMode mode)
            {
                Mode = mode;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
