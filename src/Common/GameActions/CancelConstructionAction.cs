/*
 * Lets the player cancel the building under construction on one map entity. CanExecute and Execute
 * both pass the entity id to the command layer. The action asks for confirmation, with a
 * localization key for the prompt. GetDetails finds the building the entity is constructing, loads
 * its blueprint and reports its name key, and the cost from its building requirements as what the
 * player receives back.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.GameActions {
	public class CancelConstructionAction : AbstractGameAction {
		[Inject] private ICommonAdventureFacade _adventureFacade;

		private int _mapEntityId;

		public CancelConstructionAction(int mapEntityId, Sprite icon, string executionSoundKey, int actionHUDIndex) {
			_mapEntityId = mapEntityId;
			Icon = icon;
			ExecutionSoundKey = executionSoundKey;
			ActionHUDIndex = actionHUDIndex;
		}

		public override bool CanExecute(out GameActionReason reason) {
			bool result = _adventureFacade.Commands.CanCancelConstruction(_mapEntityId);
			// The command returns only a bool, so a failure always reports Fail.
			reason = result ? GameActionReason.Success : GameActionReason.Fail;
			return result;
		}

		public override void Execute() {
			_adventureFacade.Commands.CancelConstruction(_mapEntityId);
		}

		public override IDetails GetDetails() {
			var mapEntity = _adventureFacade.MapEntities.Get(_mapEntityId);
			// The building under construction is cast to ushort to serve as a blueprint id; this
			// path expects the entity to be constructing and the blueprint to carry an
			// IsBuildingComponent.
			var buildingBlueprint = _adventureFacade.MapEntities.GetBlueprint((ushort)mapEntity.GetBuildingBeingConstructed());
			var isBuildingBlueprintComponent = buildingBlueprint.GetComponentBlueprint<IsBuildingComponent>();
			var details = new CancelConstructionDetails {
				NameKey = buildingBlueprint.NameKey,
				ReceiveIfCancelledCost = isBuildingBlueprintComponent.Requirements.Cost,
			};
			return details;
		}

		public override string ExecutionSoundKey { get; }
		public override Sprite Icon { get; }
		public override int ActionHUDIndex { get; }
		public override GameActionHighlightEvent HighlightEvent => GameActionHighlightEvent.None;
		public override bool IsToggleAction => false;
		public override bool RequiresConfirmation => true;
		public override string RequiresConfirmationDescriptionKey => "Adventure/CancelBuild/ConfirmDescription";
		public override string ToString() {
			return $"CancelConstructionAction({_mapEntityId})";
		}
	}
}
