/*
 * Models a building on the map whose interaction depends on whether the interactor is on the
 * owning team and whether the building is Normal or Pillaged. The blueprint splits its settings
 * into static data (faction, size, requirements, pillage gold) and overridable data (raze
 * percentage and state). The shared component uses team and state to decide whether movement stops
 * and what it costs. It also computes pillage gold and sell value. On interaction, the client
 * either sends the interaction result or shows a notification naming the garrison. The server's
 * result handler issues the pillage command under the same condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Economy;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class IsBuildingComponent : AbstractMapEntityComponentBlueprint
    {
        public FactionTypes Faction = FactionTypes.Sylvannia;
        public BuildSiteSize Size = BuildSiteSize.Small;
        
        [Range(0,1)]
        [Tooltip("Percentage of building cost that will be gained by opponent when razed")]
        public float RazePercentage = 0.5f;
        
        public float PillageMovementCost = 1.0f;
        public int PillageGoldGained = 50;
        public bool CanBePillagedWithInteract = true;
        
        [SerializeField]
        private BuildingRequirements _requirements;

        /// <summary>
        /// Set through SetRequirements; when non-null, the Requirements property returns it instead
        /// of the serialized _requirements.
        /// </summary>
        private IBuildingRequirements _overriddenRequirements;
        public IBuildingRequirements Requirements => _overriddenRequirements ?? _requirements;

        public void SetRequirements(IBuildingRequirements requirements)
        {
            _overriddenRequirements = requirements;
        }

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new IsBuildingComponentOverridableData
            {
                RazePercentage = RazePercentage,
                State = BuildingState.Normal
            };
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new IsBuildingComponentStaticData
            {
                Faction = Faction,
                Size = Size,
                Requirements = _requirements,
                PillageGoldGained = PillageGoldGained,
                CanBePillagedWithInteract = CanBePillagedWithInteract
            };
        }

        public override Type ServerComponentType => typeof(ServerIsBuildingComponent);
        public override Type ClientComponentType => typeof(ClientIsBuildingComponent);
        public override Type AIComponentType => typeof(AIIsBuildingComponent);

        public override int Priority => 2; // In front of convenient choice options
    }

    [Serializable]
    public class IsBuildingComponentOverridableData : IMapEntityComponentOverridableData
    {
        public float RazePercentage;
        public BuildingState State = BuildingState.Normal;
    }
    
    
    [Serializable]
    public class IsBuildingComponentStaticData : IMapEntityComponentStaticData
    {
        public IBuildingRequirements Requirements;
        public BuildSiteSize Size;
        public int PillageGoldGained;
        public FactionTypes Faction = FactionTypes.Sylvannia;
        public bool CanBePillagedWithInteract = true;
    }
    
    public abstract class CommonIsBuildingComponent : AbstractAdventureMapEntityComponent<
        IsBuildingComponentOverridableData, 
        IsBuildingComponentStaticData,
        IIsBuildingComponent>, IIsBuildingComponent
    {
        /// <summary>
        /// Raised by the State setter with the new value on every assignment, including one that
        /// repeats the current state.
        /// </summary>
        public Action<BuildingState> OnStateChanged { get; set; }
        
        public FactionTypes Faction => StaticData.Faction;
        public BuildSiteSize Size => StaticData.Size;
        public IBuildingRequirements Requirements => StaticData.Requirements;
        public float RazePercentage => OverridableData.RazePercentage;
        public BuildingState State
        {
            get => OverridableData.State;
            set
            {
                OverridableData.State = value;
                OnStateChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Applies the commander's pillage bonus as a percentage and rounds to the nearest whole
        /// gold. For example, 50 base gold with a bonus of 30 gives 50 × 1.3 = 65.
        /// </summary>
        public int CalculateGoldGainedIfPillaged(int commanderId)
        {
            var commander = AdventureFacade.Commanders.Get(commanderId);
            return Mathf.RoundToInt(StaticData.PillageGoldGained * (1f + commander.Stats.PillageBonusPercent.GetValue() * 0.01f));
        }
        
        /// <summary>
        /// Adds the given share of the base requirements cost, then of each level definition from
        /// level 2 up to the current level. At level 3, the base, level 2 and level 3 costs all
        /// count. Without a level component, or at level 1, only the base share is returned.
        /// </summary>
        public Cost GetSellValue(float percentage = 0.5f)
        {
            var cost = new Cost();
            AppendSellCost(ref cost, Requirements.Cost, percentage);

            // Check if the building has levels
            if (Entity.TryGetComponent(out ILevelComponent levelComponent) && levelComponent.Level > 1)
            {
                // Start at level 2 since Level 1 is the Requirements we already accounted for above
                for (int level = 2; level <= levelComponent.Level; level++)
                {
                    var levelData = levelComponent.GetDefinition(level);
                    AppendSellCost(ref cost, levelData.Requirements.Cost, percentage);
                }
            }

            return cost;
        }

        private void AppendSellCost(ref Cost original, Cost fullValue, float percentage)
        {
            foreach (var resource in fullValue.CostEntries)
            {
                // Floors each resource separately, so 0.5 of 125 gold yields 62 and the fraction
                // is dropped.
                var amount = Mathf.FloorToInt(percentage * resource.Amount);
                original.Append(resource.Type, amount);
            }
        }

        /// <summary>
        /// Stops movement in two cases: an interactor outside the owning team meets a Normal
        /// building, or one on the owning team meets a Pillaged building. Every other combination
        /// gives IgnoreAndProceed. GetInteractionCost tests the same two cases, so the two methods
        /// must stay in step.
        /// </summary>
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            bool isOnOwningTeam = IsInteractorOnOwningTeam(interactorId);
            bool visitListCondition = !isOnOwningTeam && OverridableData.State == BuildingState.Normal;
            bool undoVisitListCondition = isOnOwningTeam && OverridableData.State == BuildingState.Pillaged;
            MapEntityValidationResult.ResultType result = visitListCondition || undoVisitListCondition
                ? MapEntityValidationResult.ResultType.IgnoreAndStop
                : MapEntityValidationResult.ResultType.IgnoreAndProceed;
            return new MapEntityValidationResult
            {
                Result = result
            };
        }

        public override float GetInteractionCost(int interactorId)
        {
            bool isOnOwningTeam = IsInteractorOnOwningTeam(interactorId);
            bool isCost = !isOnOwningTeam && OverridableData.State == BuildingState.Normal;
            bool undoCost = isOnOwningTeam && OverridableData.State == BuildingState.Pillaged;

            // Passing through costs nothing; the fixed 0.5 applies only in the two cases where
            // CanInteract stops movement.
            if (!isCost && !undoCost)
            {
                return 0.0f;
            }

            return 0.5f;
        }
    }

    public class ClientIsBuildingComponent : CommonIsBuildingComponent, IClientMapEntityComponent
    {
        [Inject]
        private IMenuSystemManager _menuSystemManager;
        
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            // Same condition as the server's HandleInteractResult, which issues the pillage
            // command. Changing one without the other would make client and server disagree on
            // which interactions pillage.
            if (OverridableData.State == BuildingState.Pillaged || StaticData.CanBePillagedWithInteract)
            {
                SendInteractionResult(interactorId, interactionPoint);
            }
            else
            {
                // Without a parent entity, the garrison name stays empty and is still passed into
                // the localized message.
                var parentEntity = AdventureFacade.MapEntities.GetParentEntity(Entity.Id);

                string garrisonName = string.Empty;

                if (parentEntity != null)
                {
                    garrisonName = _menuSystemManager.Main.Localization.GetText(parentEntity.NameKey);
                }
                
                string buildingName = _menuSystemManager.Main.Localization.GetText(Entity.NameKey);
                
                _menuSystemManager.AdventureMenusystem.ShowWorldNotification(Entity.Id, interactorId,
                    buildingName, _menuSystemManager.Main.Localization.GetText("MapEntities/IsBuilding/InteractWithGarrison", garrisonName, buildingName), null);
            }
            
            // Runs in both branches, after the result is sent or the notification is shown.
            base.Interact(interactorId, interactionPoint);
        }
    }

    public class ServerIsBuildingComponent : CommonIsBuildingComponent, IServerMapEntityComponent
    {
        [Inject]
        private Fennelia.Networking.Commands.IServerCommandProcessor _commandProcessor;
        
        /// <summary>
        /// Both interacting with a pillageable Normal building and interacting with a Pillaged one
        /// go through the same PillageBuildingCommand request; the result argument is not read.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            if (OverridableData.State == BuildingState.Pillaged || StaticData.CanBePillagedWithInteract)
            {
                _commandProcessor.ProcessServerRequest(
                    new Common.Adventure.PillageBuildingCommand.Request(interactorId, Entity.Id, true));
            }
        }
        
        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }

    public class AIIsBuildingComponent : CommonIsBuildingComponent, IAIMapEntityComponent
    {
        [Inject] 
        private IAiPool _aiPool;
        
        /// <summary>
        /// Yields at most one pooled CommanderInteractAction aimed at this building, or no action
        /// when the pool returns null.
        /// </summary>
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            var commander = AdventureFacade.Commanders.Get(interactorId);
            var entity = AdventureFacade.MapEntities.Get(Entity.Id);
            var action = _aiPool.Action.Take<CommanderInteractAction>();
            
            if (action != null)
            {
                action.Reinitialize(commander, entity, new EmptyMapEntityResult(), CommonComponentType);
                return new IAiAction[] { action };
            }
            
            return Enumerable.Empty<IAiAction>();
        }
    }
}
