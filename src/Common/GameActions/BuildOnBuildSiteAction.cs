/*
 * Wraps one build order for one build site as a game action. The constructor fixes the site id,
 * the blueprint id and the icon, sound and HUD values. CanExecute asks the adventure command layer
 * whether that blueprint can be built there and turns the error code into a GameActionReason, and
 * Execute issues the same build command. TeamColor and GetDetails read the site's owning team from
 * the injected facade each time they are called, so the facade must be injected before either is
 * used.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	public class BuildOnBuildSiteAction : AbstractGameAction {
		[Inject] private ICommonAdventureFacade _adventureFacade;

		/// <summary>
		/// Static and shared by every instance; IconScale returns it, so changing it resizes the
		/// icon of all build-site actions at once.
		/// </summary>
		public static float PortraitScale = 2f;

		private int _buildSiteId;
		private ushort _buildingBlueprintId;
		private Vector2 _iconOffset;

		public BuildOnBuildSiteAction(int buildSiteId, ushort buildingBlueprintId, Sprite icon, Vector2 iconOffset, string executionSoundKey, int actionHUDIndex) {
			_buildSiteId = buildSiteId;
			_buildingBlueprintId = buildingBlueprintId;
			Icon = icon;
			_iconOffset = iconOffset;
			ExecutionSoundKey = executionSoundKey;
			ActionHUDIndex = actionHUDIndex;
		}

		public ushort BuildingBlueprintId => _buildingBlueprintId;
		public int BuildSiteId => _buildSiteId;

		public override float IconScale => PortraitScale;
		public override Vector2 IconPivot => _iconOffset;

		/// <summary>
		/// Looked up on each read rather than stored, so the color follows the site's current
		/// owner.
		/// </summary>
		public override int TeamColor => _adventureFacade.MapEntities.GetOwningTeamId(_buildSiteId);

		public override bool CanExecute(out GameActionReason reason) {
			var result = _adventureFacade.Commands.CanBuildOnBuildSite(_buildSiteId, _buildingBlueprintId);
			if (result.success) {
				reason = GameActionReason.Success;
				return true;
			}
			// Only these three error codes get their own reasons; any other code falls back to
			// Fail.
			switch (result.errorCode) {
				case BuildOnBuildSiteCommand.CantAfford:
					reason = GameActionReason.CantAfford;
					break;
				case BuildOnBuildSiteCommand.ResearchRequirementsNotMet:
					reason = GameActionReason.MissingResearch;
					break;
				case BuildOnBuildSiteCommand.BannedBuilding:
					reason = GameActionReason.DisabledByMap;
					break;
				default:
					reason = GameActionReason.Fail;
					break;
			}
			return false;
		}

		public override void Execute() {
			_adventureFacade.Commands.BuildOnBuildSite(_buildSiteId, _buildingBlueprintId);
		}

		public override IDetails GetDetails() {
			return new BuildOnBuildSiteDetails {
				MapEntityDetails = _adventureFacade.MapEntities.GetDetailsFromBlueprint(_buildSiteId, _buildingBlueprintId, _adventureFacade.MapEntities.GetOwningTeamId(_buildSiteId))
			};
		}

		public override string ExecutionSoundKey { get; }
		public override Sprite Icon { get; }
		public override int ActionHUDIndex { get; }
		public override GameActionHighlightEvent HighlightEvent => GameActionHighlightEvent.None;
		public override bool IsToggleAction => false;
		public override string ToString() {
			// The blueprint id is cast to the AdventureMapEntities enum so the log shows a member
			// name when the value matches one.
			return $"BuildOnBuildSiteAction({_buildSiteId}, {(AdventureMapEntities)_buildingBlueprintId})";
		}
	}
}
