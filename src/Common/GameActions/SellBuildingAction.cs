/*
 * Wraps selling a building as a HUD action that asks for confirmation first. CanExecute gives only
 * Success or Fail, with no more specific reason. Execute issues the sell command, and GetDetails
 * shows sell details for the entity. The facade arrives through Zenject field injection after
 * construction.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions
{
    public class SellBuildingAction : AbstractGameAction
    {
        public SellBuildingAction(int mapEntityId, Sprite icon, string executionSoundKey, int actionHUDIndex)
        {
            _mapEntityId = mapEntityId;
            Icon = icon;
            ExecutionSoundKey = executionSoundKey;
            ActionHUDIndex = actionHUDIndex;
        }

        public override bool CanExecute(out GameActionReason reason)
        {
            bool success = _adventureFacade.Commands.CanSellBuilding(_mapEntityId);
            // The facade returns only a bool, so every refusal is reported as the generic Fail.
            reason = success ? GameActionReason.Success : GameActionReason.Fail;
            return success;
        }

        public override void Execute()
        {
            _adventureFacade.Commands.SellBuilding(_mapEntityId);
        }

        public override IDetails GetDetails()
        {
            return new SellBuildingDetails
            {
                MapEntityDetails = _adventureFacade.MapEntities.GetDetailsFromId(_mapEntityId)
            };
        }

        public override string ExecutionSoundKey { get; }
        public override Sprite Icon { get; }
        public override int ActionHUDIndex { get; }
        public override GameActionHighlightEvent HighlightEvent => GameActionHighlightEvent.None;
        public override bool IsToggleAction => false;
        /// <summary>
        /// The confirmation prompt uses the description text found under this localization key.
        /// </summary>
        public override bool RequiresConfirmation => true;
        public override string RequiresConfirmationDescriptionKey => "Adventure/SellBuilding/ConfirmDescription";
        public override string ToString() => $"{nameof(SellBuildingAction)}({_mapEntityId})";

        [Inject] ICommonAdventureFacade _adventureFacade;
        private int _mapEntityId;
    }
}
