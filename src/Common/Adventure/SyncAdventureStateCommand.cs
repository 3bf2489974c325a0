/*
 * Rebuilds the client's adventure state from a response that may be split into parts. Compressed
 * state arrives as numbered byte chunks, which are collected in a static buffer and decompressed
 * once the last part is in. Uncompressed state arrives whole as JSON text. The resulting string is
 * deserialized into the client adventure facade. When that game is in adventure mode and still at
 * turn 0, the game-started event is raised and the other players are reported as recently played.
 */
using Bitwave.Platform;
using System.Collections.Generic;
using Analytics.Events;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Commands;
using SongsOfConquest.Common.Entities;
using static SongsOfConquest.Common.Extensions;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;


namespace SongsOfConquest.Common.Adventure
{
    public class SyncAdventureStateCommand : ISyncCommandContainer
    {
        public class Response : ICommandResponse
        {
            public int CurrentPart;
            public int TotalParts;
            /// <summary>
            /// Chunk of compressed data; ignored when IsCompressed is false, in which case
            /// UncompressedJSON carries the state.
            /// </summary>
            public byte[] PartialData;
            public string LevelName;
            public bool IsCompressed;
            public string UncompressedJSON;

            public Response(int currentPart, int totalParts, byte[] partialData, string levelName, bool isCompressed,
                string uncompressedJson)
            {
                CurrentPart = currentPart;
                TotalParts = totalParts;
                PartialData = partialData;
                LevelName = levelName;
                IsCompressed = isCompressed;
                UncompressedJSON = uncompressedJson;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [InjectOptional] private IClientAdventureFacade _clientAdventureFacade;
            [Inject(Id = "Fast")] private ICompressionUtility _compressionUtility;
            [Inject] private IGameEvents _gameEvents;
            [Inject] private IGame _game;
            [Inject] private IUserRelationshipManager _relationshipManager;
            [Inject] private IPlatformUtility _platformUtility;
            
            /// <summary>
            /// Static, so chunks persist between responses and are shared by every executor
            /// instance. Parts must arrive in order, and a part numbered 1 or below clears the
            /// buffer first.
            /// </summary>
            private static List<byte> _compiledData = new();
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Only clients rebuild state; on the server this response changes nothing.
                if (!info.isServer)
                {
                    if (response.IsCompressed)
                    {
                        if (response.CurrentPart <= 1)
                        {
                            _compiledData.Clear();
                        }

                        _compiledData.AddRange(response.PartialData);
                    }

                    // && binds before ||, so the state is finished when the last compressed part
                    // has arrived, or at once for uncompressed data. Example: with TotalParts 3,
                    // parts 1, 2 and 3 are appended and decompression happens on part 3.
                    if (response.IsCompressed && response.CurrentPart == response.TotalParts || !response.IsCompressed)
                    {
                        string gameState = string.Empty;
                        
                        if (response.IsCompressed)
                        {
                            gameState = _compressionUtility.Decompress(_compiledData.ToArray());
                        }
                        else
                        {
                            gameState = response.UncompressedJSON;
                        }
                        
                        _clientAdventureFacade.Deserialize(gameState);

                        // Start events fire only in adventure mode at turn 0, so a resync later in
                        // the game does not raise them.
                        if (_clientAdventureFacade.GameMode == GameMode.Adventure && _clientAdventureFacade.Teams.CurrentTurn == 0)
                        {
                            _gameEvents.Started(_game, _clientAdventureFacade);
                            ReportCurrentPlayersAsRecentlyPlayed();
                        }

                    }
                }
            }

            private void ReportCurrentPlayersAsRecentlyPlayed()
            {
                if (!_game.isOnline)
                {
                    return;
                }

                // The pooled list goes back to the pool when the using scope ends. Ids that fail
                // to parse are left out, so the report may be shorter than the player list.
                using var _ = ListPool<NativeUserID>.Get(out var userIds);
                foreach (var playerState in _game.AllPlayers)
                {
                    var userId = _platformUtility.TryParseFromString(playerState.userID);
                    if (userId != null)
                    {
                        userIds.Add(userId);
                    }
                }
                
                _relationshipManager.ReportAsRecentlyPlayed(userIds);
            }
        }
    }
}
