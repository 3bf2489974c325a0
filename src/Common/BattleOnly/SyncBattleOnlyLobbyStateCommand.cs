/*
 * Reassembles the chunked lobby state on the client. Each response carries a 1-based part number,
 * the total part count and a byte chunk. Chunks are appended to a static buffer that is reset when
 * part 1 arrives. When the last part arrives, the collected bytes are decompressed into JSON and
 * loaded into the lobby facade.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.BattleOnly
{
    public class SyncBattleOnlyLobbyStateCommand : ISyncCommandContainer
    {
        public class Response : ICommandResponse
        {
            public int CurrentPart;
            public int TotalParts;
            public byte[] PartialData;

            public Response(int currentPart, int totalParts, byte[] partialData)
            {
                CurrentPart = currentPart;
                TotalParts = totalParts;
                PartialData = partialData;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// The buffer is static and shared by every executor instance, so parts must arrive in
            /// order and only one transfer may run at a time.
            /// </summary>
            private static readonly List<byte> _compiledData = new List<byte>();

            [Inject] 
            private ICommonBattleOnlyLobbyFacade _lobbyFacade;

            [Inject(Id = "Fast")]
            private ICompressionUtility _compressionUtility;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The server skips execution because it produced the data itself.
                if (info.isServer)
                    return;

                // Part 1, or any lower number, starts a new transfer and drops leftovers from an
                // earlier one.
                if (response.CurrentPart <= 1)
                {
                    _compiledData.Clear();
                }
                
                _compiledData.AddRange(response.PartialData);

                // With TotalParts 3, decompression runs only after the third chunk has been
                // appended.
                if (response.CurrentPart == response.TotalParts)
                {
                    string json = _compressionUtility.Decompress(_compiledData.ToArray());
                    _lobbyFacade.Deserialize(json);
                }
            }
        }
    }
}
