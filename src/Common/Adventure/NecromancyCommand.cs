/*
 * Turns a commander's dead troops into zombie troops that are offered to join that commander.
 * GetZombieReference is shared by the validator and the builder, so both compute the same zombie
 * count. The validator accepts only server-created requests and returns a byte code for the first
 * check that fails. The builder splits the zombies into stacks and issues an
 * OfferTroopsToJoinCommand request with the Necromancy join type.
 */
using Zenject;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Unity.Mathematics;

using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate;
using System.Linq;

namespace SongsOfConquest.Common.Adventure
{
    public class NecromancyCommand : ICommandContainer
    {

        /// <summary>
        /// Counts only dead troops whose definition has CanTurnIntoZombie. Their sizes are summed,
        /// scaled by the wielders.zombieModifier config value (1.0 is passed as the default) and
        /// rounded up. With eligible dead troops of 7 and 4 and a modifier of 0.5, 11 * 0.5 = 5.5
        /// gives 6.
        /// </summary>
        private static TroopReference GetZombieReference(IGameConfig gameConfig, ITroopLookup troopLookup, TroopReference[] deadTroops)
        {
            int numSoldiersMissing = deadTroops
                .Where(x => troopLookup.GetDefinition(x).CanTurnIntoZombie)
                .Sum(x => x.Size);
            
            int amountToCreate = (int)math.ceil(gameConfig.GetValue("wielders.zombieModifier", 1.0f) * numSoldiersMissing);
            return new TroopReference(2, 8, amountToCreate, TroopUpgradeType.Vanilla);
        }

        /// <summary>
        /// Failure codes returned by the validator, one for each check.
        /// </summary>
        public static byte NOT_CREATED_BY_SERVER = 101;
        public static byte NO_SUCH_COMMANDER = 102;
        public static byte NO_TROOPS_TO_CONVERT = 103;
        public static byte COMMANDER_CANT_GENERATE_ZOMBIES = 104;
        
        public class Request : ICommandRequest
        {
            public int commanderId;
            public TroopReference[] deadTroops;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private IGameConfig _gameConfig;
            [Inject] private ITroopLookup _troopLookup;
            [Inject] private Server.Gamestate.IServerAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Checks run in this order, so the first one that fails decides the code.
                if (!info.isServerCreatedRequest)
                {
                    return Fail(NOT_CREATED_BY_SERVER);
                } 
                if (_adventureFacade.Commanders.Get(request.commanderId) == null)
                {
                    return Fail(NO_SUCH_COMMANDER);
                }
                if (_adventureFacade.Commanders.GetDefinition(request.commanderId).CanGenerateZombies == false)
                {
                    return Fail(COMMANDER_CANT_GENERATE_ZOMBIES);
                }
                // A zombie reference with a Size of zero or less, as when no dead troop can turn,
                // leaves nothing to offer.
                if (GetZombieReference(_gameConfig, _troopLookup, request.deadTroops).Size <= 0)
                {
                    return Fail(NO_TROOPS_TO_CONVERT);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IGameConfig _gameConfig;
            [Inject] private ITroopLookup _troopLookup;
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                TroopReference zombieReference = GetZombieReference(_gameConfig, _troopLookup, request.deadTroops);
                int maxTroopSize = _adventureFacade.GetMaxTroopSize(zombieReference, TroopParentType.Commander, request.commanderId);
                // Splits the zombies into full stacks plus one remainder: a Size of 25 with a max
                // size of 10 gives stacks of 10, 10 and 5.
                var troopSizes = Enumerable.Repeat(maxTroopSize, zombieReference.Size / maxTroopSize).ToList();
                if (zombieReference.Size % maxTroopSize != 0)
                {
                    troopSizes.Add(zombieReference.Size % maxTroopSize);
                }

                TroopReference[] troopsToOffer = troopSizes.Select((size, i) => new TroopReference(zombieReference, size)).ToArray();
                // At most nine stacks are offered; any zombies beyond them are dropped.
                troopsToOffer = troopsToOffer.Take(9).ToArray();
                // The zombies are not added to the commander directly; they are offered through
                // the join flow.
                Add(new OfferTroopsToJoinCommand.Request() { commanderId = request.commanderId, troopsToOffer = troopsToOffer, joinType = FightOrFlight.HostileJoinType.Necromancy });
            }
        }
    }
}
