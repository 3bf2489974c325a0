/*
 * Drives an AI option that moves one commander toward another and hands troops over through a
 * troop-balancing action. Reinitialize takes that action from the pool and sets it up with both
 * commanders. It then passes the action to the base setup, together with the recipient's reachable
 * positions: its own tile, or the interaction points of the building storing it. The
 * considerations throw the option away when the commander's region was selected for defense, when
 * the recipient gains no new army, or when a blackboard mule target names a different recipient.
 * After interacting, the matching mule entry is removed, and Reset clears both references.
 */
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderMoveAndGiveTroopsOption : MoveAndInteractOption, IReinitializable<ICommanderState, ICommanderState>, IAiOptionDebugDetails
    {
        [Inject] private IAiTerrain _aiTerrain;
        [Inject] private ICommonAdventureFacade _adventureFacade;
        
        private ICommanderState _commanderToGiveTo;
        private BalanceTroopsToReceiverAdvantageAction _balanceTroopsToReceiverAdvantageAction;

        public override int InitialPoolCount => 4;
        /// <summary>
        /// The balancing action is set only in Reinitialize and nulled in Reset, so this is
        /// meaningful only between those calls.
        /// </summary>
        public override bool CanExecute => base.CanExecute && _balanceTroopsToReceiverAdvantageAction.CanExecute;

        public void Reinitialize(ICommanderState commander, ICommanderState commanderToGiveTo)
        {
            _commanderToGiveTo = commanderToGiveTo;

            _balanceTroopsToReceiverAdvantageAction =
                AiPool.Action.Take<BalanceTroopsToReceiverAdvantageAction>();
            _balanceTroopsToReceiverAdvantageAction.Reinitialize(commander, _commanderToGiveTo);
            // The action already holds both commanders here, because it was reinitialized on the
            // line above.
            Reinitialize(commander, GetCommanderPositions(_commanderToGiveTo), _balanceTroopsToReceiverAdvantageAction); 
            // Read after the base Reinitialize. Threat is ignored whenever the move is estimated
            // to end next to the recipient.
            CareAboutThreat = !MoveAction.EstimateIfWillStandNextToAfterMove;
        }
        

        protected override void AfterInteract()
        {
            // Only a mule entry whose mule is this commander and whose target is this recipient is
            // removed, so other mule plans stay on the blackboard.
            if (TryGetRelevantMuleObject(out var relevantMule))
                Blackboard.RemoveObject(relevantMule);
        }

        private Vector2Int[] GetCommanderPositions(ICommanderState commander)
        {
            // A recipient stored in a building is reached through the building's calculated
            // interaction points rather than through its own position.
            if (commander.IsStoredInBuilding())
            {
                var interactionPoints = _adventureFacade.MapEntities.Get(commander.StoredBuildingId)
                    .GetComponent<IInteractableComponent>();
                return interactionPoints.CalculatedInteractionPoints;
            }

            return new[] {commander.Position};
        }

        private bool TryGetRelevantMuleObject(out MuleBlackboardObject muleObject)
        {
            return Blackboard.TryGetMuleTarget(Commander, out muleObject)
                   && muleObject.MuleCommanderId == Commander.Id
                   && muleObject.TargetCommanderId == _commanderToGiveTo.Id;
        }

        public override void Reset()
        {
            base.Reset();
            _balanceTroopsToReceiverAdvantageAction = null;
            _commanderToGiveTo = null;
        }

        protected override void AdditionalConsiderations()
        {
            Consider("Selected region", input => input.CommanderRegion.Get(Commander).SelectedReason != SelectReason.Defend
                ? UtilityCalculation.Indifferent
                : UtilityCalculation.ThrowAway);
            Consider("Check army gain for recipient", input =>
            {
                // Both conditions must hold, otherwise the option is thrown away. If they hold and
                // there is no mule target, the result is Indifferent. A mule target aimed at
                // another commander gives ThrowAway, and one aimed at this recipient gives
                // Indifferent.
                return input.ArmyRecruitment.Get(_commanderToGiveTo, Commander).FoundNewArmy
                       && input.CanGiveTroopsAway(Commander)
                    ? !Blackboard.TryGetMuleTarget(Commander, out var relevantMule)
                        ? UtilityCalculation.Indifferent
                        : relevantMule.TargetCommanderId != _commanderToGiveTo.Id
                            ? UtilityCalculation.ThrowAway
                            : UtilityCalculation.Indifferent
                    : UtilityCalculation.ThrowAway;
            });
            Consider("Base score and ignore pickups if close", input =>
            {
                var output = TakeCalculation();
                output.Score = AiUtilityScore.Always;
                // Moves estimated to end adjacent to the recipient get a 1.5 multiplier on the
                // Always score.
                if (MoveAction.EstimateIfWillStandNextToAfterMove)
                    output.Multiplier = 1.5f;
                
                return output;
            });
            Consider("Is standing next to", _ =>
            {
                var output = UtilityCalculation.Indifferent;
                // Already standing next to the recipient gives rank 70, so the handover is ranked
                // ahead of lower-ranked options.
                if (IsStandingNextTo)
                {
                    output = TakeCalculation();
                    output.Score = AiUtilityScore.Always;
                    output.Rank = 70;
                }
               
                return output;
            });
        }

        protected override IRegion<AdventureRegionData> GetOptionRegion()
        {
            // Uses the recipient's own position even when it is stored in a building.
            return _aiTerrain.GetRegion(_commanderToGiveTo.Position);
        }

        public override Vector2Int? Position => _commanderToGiveTo.Position;

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        public override byte Icon => AiDebuggerIcon.wielderArmyRecruit;
        public override string Name => $"Move {PrettyDebug(Commander)} towards ({PrettyDebug(_commanderToGiveTo)}) and give troops away";
    }
}
