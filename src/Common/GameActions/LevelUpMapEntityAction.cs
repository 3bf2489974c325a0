/*
 * Wraps the level-up command for one map entity as a HUD game action. CanExecute asks the
 * adventure facade whether the level-up is allowed and turns its error code into a
 * GameActionReason. Execute issues the command, and GetDetails builds level-up details for the
 * entity. The facade is injected into a field by Zenject after construction, so none of these may
 * run before injection.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions
{
    public class LevelUpMapEntityAction : AbstractGameAction
    {
        public LevelUpMapEntityAction(int mapEntityId, Sprite icon, string executionSoundKey, int actionHUDIndex)
        {
            _mapEntityId = mapEntityId;
            Icon = icon;
            ExecutionSoundKey = executionSoundKey;
            ActionHUDIndex = actionHUDIndex;
        }

        public override HUDActionType ActionType => HUDActionType.LevelUpMapEntity;

        public override bool CanExecute(out GameActionReason reason)
        {
            var result = _adventureFacade.Commands.CanLevelUpMapEntity(_mapEntityId);
            if (result.success)
            {
                reason = GameActionReason.Success;
                return true;
            }

            // LevelIsBanned becomes Hidden rather than a failure reason. Any error code not listed
            // here, including a missing building, becomes Fail.
            switch (result.errorCode)
            {
                case LevelUpMapEntityCommand.CantAfford:
                    reason = GameActionReason.CantAfford;
                    break;
                case LevelUpMapEntityCommand.MissingResearch:
                    reason = GameActionReason.MissingResearch;
                    break;
                case LevelUpMapEntityCommand.LevelIsBanned:
                    reason = GameActionReason.Hidden;
                    break;
                default:
                    reason = GameActionReason.Fail;
                    break;
            }

            return false;
        }

        public override void Execute()
        {
            _adventureFacade.Commands.LevelUpMapEntity(_mapEntityId);
        }

        public override IDetails GetDetails()
        {
            return new LevelUpBuildingDetails
            {
                MapEntityDetails = _adventureFacade.MapEntities.GetDetailsFromId(_mapEntityId)
            };
        }

        public override Sprite Icon { get; }
        public override string ExecutionSoundKey { get; }
        public override int ActionHUDIndex { get; }
        public override GameActionHighlightEvent HighlightEvent => GameActionHighlightEvent.None;
        public override bool IsToggleAction => false;
        public override string ToString() => $"{nameof(LevelUpMapEntityAction)}({_mapEntityId})";
        
        /// <summary>
        /// Field injection happens after the constructor runs, so the constructor must not use the
        /// facade.
        /// </summary>
        [Inject] ICommonAdventureFacade _adventureFacade;

        private int _mapEntityId;
    }
}
