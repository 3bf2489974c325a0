/*
 * Offers the purchase of one research definition at one map entity. CanExecute, Execute and
 * GetDetails each look up the entity's owning team when called, so the action targets whoever owns
 * the entity at that moment. CanExecute and Execute pass the same entity, research type and team
 * to the command layer. GetDetails builds the cost and requirement data for display from the
 * team's resources, the research already held and the buildings already available at the entity.
 * The HUD slot comes from the sorting index, which SetSortingIndex can replace after construction.
 */
using System.Linq;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	public class BuyResearchAction : AbstractGameAction {
		[Inject] private ICommonAdventureFacade _adventureFacade;
		[Inject] private IResearchLookup _researchLookup;
		[Inject] private IResearchProvider _researchProvider;
		[Inject] private ICommonMapEntityManager _entityManager;
		[Inject] private IMapEntityManifest _entityManifest;

		private int _mapEntityId;
		private IResearchDefinition _researchDefinition;
		private int _sortingIndex;

		public BuyResearchAction(int mapEntityId, IResearchDefinition researchDefinition, int sortingIndex, string soundKey) {
			_mapEntityId = mapEntityId;
			_researchDefinition = researchDefinition;
			_sortingIndex = sortingIndex;
			ExecutionSoundKey = soundKey;
		}

		public ResearchTypes GetResearchType() {
			// The definition's numeric Id is read as a ResearchTypes value, and the command calls
			// below use the same cast.
			return (ResearchTypes)_researchDefinition.Id;
		}

		public override bool CanExecute(out GameActionReason reason) {
			var result = _adventureFacade.Commands.CanBuyResearch(_mapEntityId, (ResearchTypes)_researchDefinition.Id, _adventureFacade.MapEntities.GetOwningTeamId(_mapEntityId));
			if (result.success) {
				reason = GameActionReason.Success;
				return true;
			}
			// Only CantAfford and MissingResearch get their own reasons; every other error code
			// becomes Fail.
			switch (result.errorCode) {
				case Adventure.BuyResearchCommand.CantAfford:
					reason = GameActionReason.CantAfford;
					break;
				case Adventure.BuyResearchCommand.MissingResearch:
					reason = GameActionReason.MissingResearch;
					break;
				default:
					reason = GameActionReason.Fail;
					break;
			}
			return false;
		}

		public override void Execute() {
			_adventureFacade.Commands.BuyResearch(_mapEntityId, (ResearchTypes)_researchDefinition.Id, _adventureFacade.MapEntities.GetOwningTeamId(_mapEntityId));
		}

		public override IDetails GetDetails() {
			var team = _adventureFacade.Teams.Get(_adventureFacade.MapEntities.GetOwningTeamId(_mapEntityId));
			var purchasedResearch = _researchProvider.GetTeamWideAndMapEntityResearch(_adventureFacade.MapEntities.GetOwningTeamId(_mapEntityId), _mapEntityId).Select(x => x.Type);
			var alreadyPurchasedBuildingIds = BuildingRequirementValidator.GetAvailableBuildings(_entityManager, _mapEntityId);

			var researchDetails = _researchLookup.GetDetails ((ResearchTypes)_researchDefinition.Id);
			// Sets the team's current resources on the cost so the cost can be shown against what
			// the team has.
			researchDetails.Cost.AvailableResources = team.Resources;
			// Purchased research is gathered a second time through the facade, as a list of types
			// for the research details, separate from the sequence given to the requirement
			// details.
			researchDetails.PurchasedResearch = _adventureFacade.Research.GetGlobalAndLocal(_adventureFacade.MapEntities.GetOwningTeamId(_mapEntityId), _mapEntityId, false).Select(x => x.Type).ToList();
			
			var requirementDetails = new BuildingRequirementsDetails(_researchDefinition.Requirements, team.Resources, purchasedResearch, _researchLookup, alreadyPurchasedBuildingIds, _entityManifest, false);
			return new BuyResearchDetails {
				Research = researchDetails,
				RequirementsDetails = requirementDetails
			};
		}

		public override Sprite Icon => _researchDefinition.Icon;
		public override string ExecutionSoundKey { get; }
		public override int ActionHUDIndex => _sortingIndex;
		public override GameActionHighlightEvent HighlightEvent => GameActionHighlightEvent.None;
		public override bool IsToggleAction => false;
		public override string ToString() {
			return $"BuyResearchAction({_mapEntityId}, {_researchDefinition.NameKey})";
		}

		/// <summary>
		/// Changes only the value that ActionHUDIndex reports.
		/// </summary>
		public void SetSortingIndex(int newSortingIndex) {
			_sortingIndex = newSortingIndex;
		}
	}
}
