/*
 * Moves a battle troop straight to a destination cell, swapping places with a troop found there.
 * Only server-created requests for an existing troop pass. The builder turns the move into one or
 * two position entries carried by a Response, then asks UpdateBattlePositionBacteriasCommand to
 * refresh each moved troop. The executor applies every entry's new position in a single
 * UpdatePositions call.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class TeleportBattleTroopCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int Id;
            public Vector2Int Destination;

            public Request(int id, Vector2Int destination)
            {
                Id = id;
                Destination = destination;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return new ValidationResult(
                    info.isServerCreatedRequest &&
                    _battleFacade.Troops.Get(request.Id) != null);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<TeleportBattleTroopCommand.Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                IBattleTroopState selectedState = _battleFacade.Troops.Get(request.Id);
                // The lookup uses the mover's TeamId and the destination; a non-null result turns
                // the teleport into a swap.
                IBattleTroopState occupied = _battleFacade.Troops.GetAtPoint(selectedState.TeamId, request.Destination);

                if (occupied != null)
                {
                    // Each entry takes the other troop's old position. Example: mover at (2,3) and
                    // occupant at (5,1) give mover (2,3)->(5,1) and occupant (5,1)->(2,3).
                    AddBattleResponse(new Response(new[]
                    {
                        new ResponseEntry(selectedState.Id, selectedState.Position, occupied.Position),
                        new ResponseEntry(occupied.Id, occupied.Position, selectedState.Position),
                    }), true, true);
                    Add(new UpdateBattlePositionBacteriasCommand.Request(selectedState.Id));
                    Add(new UpdateBattlePositionBacteriasCommand.Request(occupied.Id));
                    // Returning here keeps the single-entry response below from also being sent.
                    return;
                }

                AddBattleResponse(new Response(selectedState, request.Destination), true, true);
                Add(new UpdateBattlePositionBacteriasCommand.Request(selectedState.Id));
            }
        }

        /// <summary>
        /// Describes one troop's move. OldPosition is carried along, but the executor applies only
        /// Id and NewPosition.
        /// </summary>
        [System.Serializable]
        public struct ResponseEntry
        {
            public int Id;
            public Vector2Int OldPosition;
            public Vector2Int NewPosition;

            public ResponseEntry(int id, Vector2Int oldPosition, Vector2Int newPosition)
            {
                Id = id;
                OldPosition = oldPosition;
                NewPosition = newPosition;
            }
        }

        public class Response : ICommandResponse
        {
            public ResponseEntry[] Entries;

            /// <summary>
            /// Convenience constructors that wrap a single move into a one-element Entries array.
            /// </summary>
            public Response(IBattleTroopState troop, Vector2Int newPosition) : this(new[]
                { new ResponseEntry(troop.Id, troop.Position, newPosition) })
            {
            }

            public Response(int id, Vector2Int oldPosition, Vector2Int newPosition) : this(new[]
                { new ResponseEntry(id, oldPosition, newPosition) })
            {
            }

            public Response(ResponseEntry[] entries)
            {
                Entries = entries;
            }
        }

        public class CommandResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Both entries of a swap reach UpdatePositions together in one call instead of as
                // two separate moves.
                _battleFacade.Troops.UpdatePositions(response.Entries.Select(
                    x => (x.Id, x.NewPosition)));
            }
        }
    }
}
