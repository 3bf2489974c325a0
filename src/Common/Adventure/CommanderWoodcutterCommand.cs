/*
 * Removes decoration from the terrain in a circle around a commander. The validator checks that
 * the commander exists, has at least GetMovementCost moves left, and belongs to the sending
 * client's team. The builder queues a movement decrease by that cost and a Response with the
 * commander's position and the requested radius. The executor turns the Response into cartography
 * remove updates for matching decoration within the radius and near the commander's elevation, and
 * applies them through IStampApplier.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;
using Int2 = Unity.Mathematics.int2;
using ICommandRequest = Fennelia.Networking.ICommandRequest;
using ICommandResponse = Fennelia.Networking.ICommandResponse;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Adventure
{
    public class CommanderWoodcutterCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int Radius;

            public Request(int commanderId, int radius)
            {
                CommanderId = commanderId;
                Radius = radius;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// Reason codes for the commander and client checks. The movement check uses
            /// ValidationFailReason.NotEnoughMovesLeft instead.
            /// </summary>
            public const byte NoSuchCommander = 1;
            public const byte IncorrectClient = 3;
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);

                if (commander == null)
                    return Fail(NoSuchCommander);
                // GetMovementCost returns 0, so this check fails only when MovesLeft is below
                // zero.
                if(commander.MovesLeft < ResponseBuilder.GetMovementCost(commander))
                    return Fail(ValidationResult.ValidationFailReason.NotEnoughMovesLeft);
                

                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.GetContainsClient(commander.TeamId, clientID))
                    return Fail(IncorrectClient);

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);

                // The decrease uses the same GetMovementCost value the validator compared against.
                Add(new DecreaseCommanderMovementCommand.Request(request.CommanderId, GetMovementCost(commander)));
                // Location is the commander's position at build time, and it becomes the centre of
                // the cleared circle.
                Add(new Response()
                {
                    Location = commander.Position,
                    Radius = request.Radius
                }, ResponseProcessType.AfterNetworkSynchronized);
            }

            /// <summary>
            /// Shared by the validator and the builder so the checked cost and the deducted cost
            /// agree. It ignores the commander and returns 0.
            /// </summary>
            public static float GetMovementCost(ICommanderState commander)
            {
                return 0.0f;
            }
        }

        public class Response : ICommandResponse
        {
            public Vector2Int Location;
            public int Radius;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;
            [Inject] private IStampApplier _stampApplier;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var cartographyValueUpdateArray = CreateStampValues(response.Location, response.Radius);
                // The server applies the stamp with ApplyStampEffect.None, while clients use
                // SameAsPrimed.
                _stampApplier.Apply(cartographyValueUpdateArray, info.isServer ? ApplyStampEffect.None : ApplyStampEffect.SameAsPrimed);
            }


            private CartographyValueUpdate[] CreateStampValues(Vector2Int Location, int radius)
            {
                var valueUpdateList = new List<CartographyValueUpdate>();
                var pointsToDraw = _adventureFacade.Level.PointsInCircle(Location, radius);
                // Elevation at the centre, against which each point in the circle is compared.
                var locationElevation = _adventureFacade.Level.GetElevation(Location);


                //Create value update for all tree cover in radius
                void TryDraw(CartographyValueType type, byte[] data, byte value)
                {
                    // A point is kept only if its elevation is within 1 of the centre: with the
                    // centre at 3, points at 2, 3 or 4 pass and a point at 5 is skipped.
                    // Decoration and standalone decoration points must then hold one of the values
                    // in data, while any other type keeps every point. Each kept point becomes a
                    // Remove update carrying data as modeData.
                    valueUpdateList.AddRange(pointsToDraw.Where(point =>
                    {
                        if (Mathf.Abs(_adventureFacade.Level.GetElevation(point.ToVector2Int()) - locationElevation) > 1)
                            return false;

                        switch (type)
                        {
                            case CartographyValueType.Decoration:
                                return data.Contains(_adventureFacade.Level.GetDecoration(point.ToVector2Int()));
                            case CartographyValueType.StandaloneDecoration:
                                return data.Contains(_adventureFacade.Level.GetStandaloneDecoration(point.ToVector2Int()));
                            default:
                                return true;
                        }

                    }).Select(point => new CartographyValueUpdate
                    {
                        type = type,
                        mode = CartographyValueUpdateMode.Remove,
                        position = point,
                        value = value,
                        isBlocking = false,
                        modeData = data
                    }));
                }

                // First, decoration points holding 1 or 2 are removed with value 7. Then
                // standalone decoration points holding 1 are removed with value 0. Both calls
                // append to the same list, which is returned as one array.
                TryDraw(CartographyValueType.Decoration, new[] { (byte)1, (byte)2 }, 7);
                TryDraw(CartographyValueType.StandaloneDecoration, new[] { (byte)1 }, 0);

                return valueUpdateList.ToArray();
            }

        }
    }
}
