/*
 * Toggles the pillaged flag of a troop dwelling, paying gold when it goes from intact to pillaged.
 * The validator requires the entity, its ITroopDwellingComponent, the commander and a
 * server-created request, and reports every failure with no code. It allows pillaging only a
 * dwelling of another faction and repairing only one of the commander's own faction. The builder
 * pays gold only on pillage: a base amount set by how many blocking points the location has,
 * scaled by the commander's pillage bonus. It always adds a Response carrying the flipped flag,
 * which the executor writes back.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class PillageTroopDwellingCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int MapEntityId;

            public Request(int commanderId, int mapEntityId)
            {
                CommanderId = commanderId;
                MapEntityId = mapEntityId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                IMapEntity mapEntity = _facade.MapEntities.Get(request.MapEntityId);
                if (mapEntity == null)
                {
                    return Fail();
                }

                ITroopDwellingComponent troop;
                if (!mapEntity.TryGetComponent<ITroopDwellingComponent>(out troop))
                {
                    return Fail();
                }

                ICommanderState commander = _facade.Commanders.Get(request.CommanderId);
                if (commander == null)
                {
                    return Fail();
                }

                var commanderFaction = commander.TeamFactionIndex;

                // Friendliness is decided by faction, not by team: the commander's
                // TeamFactionIndex is compared with the entity's owning faction.
                bool isFriendly = commanderFaction == _facade.MapEntities.GetOwningFactionId(request.MapEntityId);

                // Together with the next check, this leaves two allowed cases: pillaging an intact
                // dwelling of another faction, or repairing a pillaged dwelling of the commander's
                // own faction.
                if (troop.IsPillaged && !isFriendly)
                {
                    return Fail();
                }
                
                if (!troop.IsPillaged & isFriendly)
                {
                    return Fail();
                }

                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;
            protected override void Build(Request request, int clientID)
            {
                var mapEntity = _facade.MapEntities.Get(request.MapEntityId);
                var troop = mapEntity.GetComponent<ITroopDwellingComponent>();

                // This stays 0 for a repair, and no resource request is added in that case.
                int goldGained = 0;
                
                if (!troop.IsPillaged)
                {
                    goldGained = 250;

                    ILocationComponent location;
                    if (mapEntity.TryGetComponent<ILocationComponent>(out location))
                    {
                        // The base gold follows from the number of blocking points: 0 or 1 gives
                        // 250, 2 gives 500, and 3 or more gives 1000. A dwelling without a
                        // location component keeps 250.
                        var adjacentBlockedPlots = location.LocalBlockingPoints.Length;

                        if (adjacentBlockedPlots >= 3)
                        {
                            goldGained = 1000;
                        }
                        else if (adjacentBlockedPlots == 2)
                        {
                            goldGained = 500;
                        }
                    }
                    
                    var commanderState = _facade.Commanders.Get(request.CommanderId);

                    // The bonus is a percentage: a base of 500 with a bonus of 20 gives 500 × 1.2
                    // = 600, and a base of 1000 with a bonus of 15 gives 1150.
                    goldGained =
                        Mathf.RoundToInt(goldGained * (1f + commanderState.Stats.PillageBonusPercent.GetValue() * 0.01f));
                    
                    // The gold request is queued before the Response and goes to the commander's
                    // team.
                    Add(new AddResourceCommand.Request(commanderState.TeamId,
                        ResourceType.Gold,
                        goldGained,
                        resourceOrigin: ResourceOrigin.PickUp));                    
                }
                
                // The new flag is the inverse of the state read here: an intact dwelling becomes
                // pillaged, and a pillaged one becomes intact.
                Add(
                    new PillageTroopDwellingCommand.Response(
                        request.CommanderId,
                        request.MapEntityId,
                        newIsPillagedState: !troop.IsPillaged,
                        goldGained
                    ), ResponseProcessType.ForceExecuteAsServer
                );
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public int MapEntityId;
            public bool NewIsPillagedState;
            public int GoldGained;

            public Response(int commanderId, int mapEntityId, bool newIsPillagedState, int goldGained)
            {
                CommanderId = commanderId;
                MapEntityId = mapEntityId;
                NewIsPillagedState = newIsPillagedState;
                GoldGained = goldGained;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _facade;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The executor assigns the flag rather than flipping it, so applying the same
                // Response twice leaves the same state.
                _facade.MapEntities.Get(response.MapEntityId)
                    .GetComponent<ITroopDwellingComponent>().IsPillaged = response.NewIsPillagedState;
            }
        }
    }
}
