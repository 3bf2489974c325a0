/*
 * Reassembles lobby state that is sent to a client in numbered parts. Each Response holds one
 * chunk of compressed bytes. On clients the executor appends each chunk to a static buffer. When
 * the last part arrives, it decompresses the whole buffer and passes the text to the lobby
 * facade's Deserialize.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Lobby
{
    public class SyncLobbyStateCommand : ISyncCommandContainer
    {
        public class Response : ICommandResponse
        {
            public int CurrentPart;
            public int TotalParts;
            public byte[] PartialData;

            public Response(int currentPart, int totalParts, byte[] partialData)
            {
                this.CurrentPart = currentPart;
                this.TotalParts = totalParts;
                this.PartialData = partialData;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Static, so chunks build up across responses and executor instances. Parts must
            /// arrive in order, one transfer at a time.
            /// </summary>
            private static List<byte> _compiledData = new List<byte>();

            [Inject]
            private ICommonLobbyFacade _lobbyFacade;
            
            [Inject(Id = "Fast")]
            private ICompressionUtility _compressionUtility;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                if (info.isServer)
                    return;

                //on the very first one, clear out any previous possible data
                if (response.CurrentPart <= 1)
                {
                    // Part numbers start at 1, so a part numbered 1 or less begins a new transfer.
                    _compiledData.Clear();
                }

                _compiledData.AddRange(response.PartialData);

                //if it's the last one, go ahead and process it and give it back to the lobby
                if (response.CurrentPart == response.TotalParts)
                {
                    string decompressed = _compressionUtility.Decompress(_compiledData.ToArray());
                    _lobbyFacade.Deserialize(decompressed);
                }
            }
        }
    }
}
