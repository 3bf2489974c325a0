/*
 * Makes a map entity that holds commanders or troops attackable, and lets it fire an enabled area
 * trigger when a commander comes within range. The common base checks for the required storage at
 * Initialize and caches the first enabled area trigger. It then decides in CanInteract and
 * CanTrigger whether a visit is ignored, evaluated or interacted with. The client only reports the
 * interaction. The server chooses between reclaim, raze and attack, turns the cached trigger into
 * commands, and re-adds garrison and ballista troops before issuing an attack. The AI variant
 * offers a single interact action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AttackableComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData() => new AttackableComponentOverridableData();
        public override IMapEntityComponentStaticData CreateStaticData() => new AttackableComponentStaticData();

        public override Type ServerComponentType => typeof(ServerAttackableComponent);
        public override Type ClientComponentType => typeof(ClientAttackableComponent);
        public override Type AIComponentType => typeof(AIAttackableComponent);

        /// <summary>
        /// Priority 1, where the color components below use 0.
        /// </summary>
        public override int Priority => 1;
    }
    
    [Serializable]
    public class AttackableComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/CommanderSpawnpointComponentOverridableData/Triggers")]
        [ProfanityFiltered]
        public List<CommanderTriggerData> Triggers = new List<CommanderTriggerData>();
        /// <summary>
        /// Defaults to -1; this file only exposes it through ForcedFactionIndex.
        /// </summary>
        public int ForcedFactionIndex = -1;
    }

    public class AttackableComponentStaticData : IMapEntityComponentStaticData
    {
    }

    public abstract class CommonAttackableComponent : AbstractAdventureMapEntityComponent<AttackableComponentOverridableData, AttackableComponentStaticData, IAttackableComponent>, IAttackableComponent
    {
        [Inject] private ICommonComponentTriggerController _triggerController = default;
        /// <summary>
        /// Passed to the trigger controllers on every area-trigger check and every command request.
        /// </summary>
        protected const string TriggerControllerIdentifier = "CommonAttackableComponent";
        
        /// <summary>
        /// Filled by Initialize from the enabled area trigger. CanTrigger and the server's
        /// HandleTriggerResult read these fields, so Initialize must run before either.
        /// </summary>
        protected bool _hasAreaTrigger;
        protected CommanderTriggerData _areaTriggerData;

        /// <summary>
        /// Throws unless the entity has commander storage or troop storage. Only the first trigger
        /// that is both enabled and of Area type is kept. Disabled triggers, other trigger types
        /// and a null list all leave no area trigger.
        /// </summary>
        public override void Initialize()
        {
            bool hasCommanders = Entity.GetComponent<ICommanderStorageComponent>() != null;
            bool hasTroops = Entity.GetComponent<ITroopStorageComponent>() != null;
            if (!hasCommanders && !hasTroops)
            {
                throw new NotImplementedException("When using the AttackableComponent, at least one of ICommanderStorageComponent or ITroopStorageComponent must be present.");
            }
            _areaTriggerData = OverridableData.Triggers?.FirstOrDefault(x=>x.State == CommanderTriggerState.Enabled && x.Type == CommanderTriggerType.Area);
            if (_areaTriggerData != null)
            {
                _hasAreaTrigger = true;
            }
            base.Initialize();
        }

        /// <summary>
        /// True if there is a defending commander, if any troops are stored, or if the garrison is
        /// not empty. Each check queries the facade again on every read.
        /// </summary>
        public bool HasTroops => AdventureFacade.MapEntities.GetDefendingCommander(Entity.Id) != null || AdventureFacade.MapEntities.GetStoredTroops(Entity).Length > 0 || AdventureFacade.MapEntities.GetGarrison(Entity.Id).Any();
        public List<CommanderTriggerData> Triggers => OverridableData.Triggers;
        public int ForcedFactionIndex => OverridableData.ForcedFactionIndex;
        /// <summary>
        /// An entity without a level component counts as level 1, which the server's raze rule
        /// depends on.
        /// </summary>
        protected int CurrentLevel => Entity.GetComponent<ILevelComponent>()?.Level ?? 1;


        private bool HasBuildings()
        {
            // Only child entities that are buildings and also enabled count.
            return AdventureFacade.MapEntities.GetChildEntities(Entity.Id).Any(c => c.Category == MapEntityCategory.Building && c.IsEnabled );
        }
        
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            MapEntityValidationResult.ResultType result;
            string localizationKey = null;
            // An entity that is neutral-owned, empty of troops and without enabled buildings is
            // passed over entirely.
            if (AdventureFacade.MapEntities.IsOwnedByNeutralTeam(Entity.Id) && !HasTroops && !HasBuildings())
            {
                result = MapEntityValidationResult.ResultType.IgnoreAndProceed;
            }
            else
            {
                // The owning team interacts and stops there; any other team gets
                // EvaluateAndProceed.
                result = IsInteractorOnOwningTeam(interactorId) ? 
                    MapEntityValidationResult.ResultType.InteractAndStop 
                    : MapEntityValidationResult.ResultType.EvaluateAndProceed;

                // Even the owner is refused while the battlefield is occupied, and the refusal
                // carries a message key explaining why.
                if (result == MapEntityValidationResult.ResultType.InteractAndStop &&
                    AdventureFacade.Teams.IsBattlefieldOccupied())
                {
                    result = MapEntityValidationResult.ResultType.IgnoreAndStop;
                    localizationKey = "Adventure/SimTurns/BattlefieldIsOccupied";
                }
            }

            return new MapEntityValidationResult
            {
                Result = result,
                ComponentType = GetType(),
                LocalizationKey = localizationKey
            };
        }

        public override MapEntityValidationResult CanTrigger(int interactorId, float distance)
        {
            // With no area trigger, or beyond its distance, the entity is ignored. For example, a
            // trigger distance of 3 accepts a commander at 3 but not at 3.5.
            if (!_hasAreaTrigger || distance > _areaTriggerData.Distance)
            {
                return new MapEntityValidationResult
                {
                    Result = MapEntityValidationResult.ResultType.IgnoreAndProceed,
                    ComponentType = GetType()
                };
            }
            return _triggerController.CanTriggerMapEntity(_areaTriggerData.TriggerData, _areaTriggerData.Restriction, interactorId, Entity, GetType(), TriggerControllerIdentifier);
        }
    }

    public class ClientAttackableComponent : CommonAttackableComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            SendInteractionResult(interactorId, interactionPoint);
            base.Interact(interactorId, interactionPoint);
        }
    }

    public class ServerAttackableComponent : CommonAttackableComponent, IServerMapEntityComponent
    {
        [Inject] private IServerCommandProcessor _commandProcessor = default;
        [Inject] private IServerComponentTriggerController _triggerController = default;

        /// <summary>
        /// Only towns and settlements that have a claimable component are handled. Any other entity
        /// returns without issuing a command.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            if(Entity.Category != MapEntityCategory.Town && Entity.Category != MapEntityCategory.Settlement)
                return;
            if(!Entity.TryGetComponent(out IClaimableComponent claimableComponent))
                return;
            
            var teamId = AdventureFacade.Commanders.Get(interactorId).TeamId;
            // The intended owner of an already claimed building reclaims it directly, without an
            // attack.
            if (claimableComponent.IntendedOwnerTeamId == teamId && claimableComponent.Status == MapEntityClaimState.Claimed)
            {
                _commandProcessor.ProcessServerRequest(new SiegeReclaimCommand.Request(interactorId, Entity.Id));
                return;
            }

            //This must come after the intended reclaim because intended reclaimed should always win over a raze
            if (!HasTroops && claimableComponent.OriginalOwnerTeamId == teamId)
            {
                _commandProcessor.ProcessServerRequest(new SiegeReclaimCommand.Request(interactorId, Entity.Id));
                return;
            }

            // A level-1 town with no troops that is owned by a neutral team is razed instead of
            // attacked. For example, an empty neutral town at level 2 falls through to the attack
            // path.
            if (Entity.Category == MapEntityCategory.Town && !HasTroops && CurrentLevel == 1)
            {
                var entityTeamId = AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
                if (AdventureFacade.Teams.Get(entityTeamId).GetIsNeutral())
                {
                    _commandProcessor.ProcessServerRequest(new SiegeRazeCommand.Request(interactorId, Entity.Id));
                    return;
                }
            }
            // Issues one AddTroopCommand per garrison troop and then one per ballista, using
            // consecutive indices. For example, two troops and one ballista get indices 0, 1 and
            // 2. The attack command comes last.
            var troopIndex = 0;
            foreach (var troop in AdventureFacade.MapEntities.GetGarrison(Entity.Id))
            {
                _commandProcessor.ProcessServerRequest(new AddTroopCommand.Request(Entity.Id, TroopParentType.Garrison, 
                    troop.FactionIndex, troop.UnitIndex, troop.Size, troop.UpgradeType, troopIndex));
                troopIndex++;
            }
            foreach (var ballista in AdventureFacade.MapEntities.GetBallistas(Entity.Id))
            {
                _commandProcessor.ProcessServerRequest(new AddTroopCommand.Request(Entity.Id, TroopParentType.Garrison, 
                    ballista.FactionIndex, ballista.UnitIndex, ballista.Size, ballista.UpgradeType, troopIndex));
                troopIndex++;
            }
            _commandProcessor.ProcessServerRequest(new AttackBuildingCommand.Request(interactorId, Entity.Id));
        }

        /// <summary>
        /// Does nothing without a cached area trigger. Otherwise it derives a per-commander seed
        /// from the commander and team ids, then appends the trigger controller's commands to the
        /// response builder.
        /// </summary>
        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
            if (!_hasAreaTrigger)
            {
                return;
            }
            
            int seed = RandomSeed(interactorId, AdventureFacade.Commanders.Get(interactorId).TeamId, RandomSeedType.PerCommander );
            _triggerController.GetTriggerCommandsForEntity(_areaTriggerData.Delay, Entity, _areaTriggerData.TriggerIdentifier, _areaTriggerData.TriggerData, interactorId, TriggerExecutedCommand.TriggerSource.EntityAreaTrigger, seed, TriggerControllerIdentifier).AddToResponseBuilder(responseBuilder);
        }
    }

    public class AIAttackableComponent : CommonAttackableComponent, IAIMapEntityComponent
    {
        [Inject] private IAiPool _aiPool = default;
        
        /// <summary>
        /// Returns one pooled interact action, or an empty sequence when the pool returns null.
        /// </summary>
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            var commanderState = AdventureFacade.Commanders.Get(interactorId);
            var action = _aiPool.Action.Take<CommanderInteractAction>();
            if (action != null)
            {
                var mapEntity = AdventureFacade.MapEntities.Get(Entity.Id);
                action.Reinitialize(commanderState, mapEntity, new EmptyMapEntityResult(), CommonComponentType);
                return new[] { action };
            }

            return Array.Empty<IAiAction>();
        }
    }
}
