/*
 * Removes the commander stored in a map entity. The entity itself is kept and its id is read on
 * each call. CanExecute and GetDetails run the same eject validation, so the details show the same
 * result the button state is based on. Execute marks the remove-commander tutorial as shown and
 * then issues the eject command.
 */
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	public class EjectCommanderAction : AbstractGameAction {
		[Inject] private ICommonAdventureFacade _adventureFacade;
		[Inject] private ITutorialManager _tutorialManager;

		private IMapEntity _mapEntity;

		public EjectCommanderAction(IMapEntity mapEntity, Sprite icon, string executionSoundKey, int actionHUDIndex) {
			_mapEntity = mapEntity;
			Icon = icon;
			ExecutionSoundKey = executionSoundKey;
			ActionHUDIndex = actionHUDIndex;
		}

		public override bool CanExecute(out GameActionReason reason) {
			// Only the success flag is used, so any failure reports Fail whatever its error code.
			bool result = _adventureFacade.Commands.CanEjectCommander(_mapEntity.Id).success;
			reason = result ? GameActionReason.Success : GameActionReason.Fail;
			return result;
		}

		public override void Execute() {
			// The tutorial is marked as shown before the command is issued, whatever its outcome.
			_tutorialManager.MarkAsShown(TutorialType.RemoveCommanderFromBuilding);
			_adventureFacade.Commands.EjectCommander(_mapEntity.Id);
		}

		public override IDetails GetDetails() {
			var details = new EjectCommanderFromBuildingDetails {
				ValidationResult = _adventureFacade.Commands.CanEjectCommander(_mapEntity.Id)
			};
			return details;
		}

		public override Sprite Icon { get; }
		public override string ExecutionSoundKey { get; }
		public override int ActionHUDIndex { get; }
		public override GameActionHighlightEvent HighlightEvent => GameActionHighlightEvent.None;
		public override bool IsToggleAction => false;
		public override string ToString() {
			return $"EjectCommanderAction({_mapEntity.Id})";
		}
	}
}
