/*
 * Handles a team's purchase of a commander over the network. A Request names the commander, the
 * team, and either a world position or a map entity id. RequestValidator rejects the request with
 * one of the byte reason codes declared at the top. On success, ResponseBuilder queues a resource
 * withdrawal for each cost entry, then a commander spawn, then a Response holding the commander
 * and team. The validator and the builder both resolve the commander definition through
 * IWielderLookup, so the Cost that is checked is also the Cost that is withdrawn.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;
using ICommandRequest = Fennelia.Networking.ICommandRequest;
using ICommandResponse = Fennelia.Networking.ICommandResponse;
using SongsOfConquest.Common.Ai;
using static SongsOfConquest.Common.Economy.Cost;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.UI;

namespace SongsOfConquest.Common.Adventure
{
    public class BuyCommanderCommand : ICommandContainer
    {
        /// <summary>
        /// Reason codes passed to Fail, so the caller can tell which validation check rejected the
        /// purchase.
        /// </summary>
        public const byte CantAfford = 10;
        public const byte NotEnoughSpace = 11;
        public const byte AlreadyOwnsCommander = 12;
        public const byte BannedCommander = 13;
        public const byte AiDifficultyPreventBuyCommander = 14;

        public class Request : ICommandRequest
        {
            public CommanderReference Reference;
            public int TeamId;
            public Vector2Int WorldPosition;
            /// <summary>
            /// A negative value means no map entity is used, and ResponseBuilder spawns at
            /// WorldPosition instead of asking the level for a spawn point near an entity.
            /// </summary>
            public int MapEntityId = -1;

            /// <summary>
            /// Spawns at an explicit world position. MapEntityId is forced to -1 so the builder
            /// uses WorldPosition.
            /// </summary>
            public Request(
                CommanderReference reference, 
                int teamId, 
                Vector2Int worldPosition)
            {
                Reference = reference;
                TeamId = teamId;
                WorldPosition = worldPosition;
                MapEntityId = -1;
            }

            /// <summary>
            /// Spawns beside a map entity. WorldPosition keeps its default value and the builder
            /// ignores it as long as mapEntityId is zero or more.
            /// </summary>
            public Request(
                CommanderReference reference,
                int teamId,
                int mapEntityId)
            {
                Reference = reference;
                TeamId = teamId;
                MapEntityId = mapEntityId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IWielderLookup _wielderLookup;
            [Inject] private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

            /// <summary>
            /// The checks run in a fixed order and the first failure wins: team membership (client
            /// requests only), duplicate ownership, affordability, population cap, AI difficulty,
            /// then ban. A commander that is both owned and banned therefore reports
            /// AlreadyOwnsCommander.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Server-created requests skip the membership check. A client request fails, with
                // no specific reason code, unless the sending client belongs to the team.
                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.GetContainsClient(request.TeamId, clientID))
                    return Fail();

                if (_adventureFacade.Commanders.GetForTeam(request.TeamId).FirstOrDefault(x => x.Reference == request.Reference) != null)
                    return Fail(AlreadyOwnsCommander);

                var def = _wielderLookup.Get(request.Reference);
                var teamState = _adventureFacade.Teams.Get(request.TeamId);
                if (!_adventureFacade.Teams.Get(request.TeamId).Resources.CanAffordCost(def.Cost))
                    return Fail(CantAfford);

                // The cap is compared against the commanders the team already has. With 3
                // commanders and a cap of 3, the purchase fails with NotEnoughSpace.
                if (_adventureFacade.Commanders.GetForTeam(request.TeamId).Length >= teamState.Stats.CommanderPopulationCap.GetValue())
                    return Fail(NotEnoughSpace);

                if (!_aiAdventureDifficultySettings.CanBuyCommander(request.TeamId))
                    return Fail(AiDifficultyPreventBuyCommander);

                if (_adventureFacade.Teams.IsBanned(request.TeamId, request.Reference))
                    return Fail(BannedCommander);


                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IWielderLookup _wielderLookup;
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(
                Request request, 
                int clientID)
            {
                var def = _wielderLookup.Get(request.Reference);
                // There is one withdrawal per cost entry, each tagged as a commander expense, so a
                // cost made of two resource types yields two withdraw requests.
                foreach (var cost in def.Cost.CostEntries)
                    Add(new WithdrawResourceCommand.Request(
                        request.TeamId, 
                        cost.Type, 
                        cost.Amount,
                        WithdrawResourceCommand.ExpenseType.Commander));
                
                // With MapEntityId 5, the level picks a spawn point for that entity and team. With
                // -1, the request's WorldPosition is used unchanged.
                var spawnPosition = request.MapEntityId >= 0 
                    ? _adventureFacade.Level.TryGetSpawnPointForMapEntity(request.MapEntityId, request.TeamId) 
                    : request.WorldPosition;
                
                Add(new SpawnCommanderCommand.Request(request.Reference, 
                    request.TeamId,  
                    spawnPosition,
                    SpawnCommanderCommand.SpawnCommanderReason.Purchase));

                // This is added after the withdrawals and the spawn, and carries only the
                // commander reference and the team.
                Add(new Response()
                {
                    Reference = request.Reference,
                    TeamId = request.TeamId
                }, ResponseProcessType.Normal);
            }
        }

        [System.Serializable]
        public class Response : ICommandResponse
        {
            public CommanderReference Reference;
            public int TeamId;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
