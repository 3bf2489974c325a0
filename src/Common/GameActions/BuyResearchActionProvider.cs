/*
 * An editor-configured asset that turns research categories and standalone research stacks into
 * purchase actions for a map entity. GetMapEntityActions stores the container and resolves the
 * settings and facade into fields that CheckDefinition reads, so CheckDefinition works only after
 * that method has run. Category actions come first, at their own stack indexes. Each standalone
 * stack that yields a definition then takes the next HUD slot from 0 to 5 that no category action
 * uses. All actions are injected before they are returned.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	[CreateAssetMenu(fileName = "BuyResearchActionProvider",
		menuName = "Research/GameActions/MapEntities/Buy Research")]
	public class BuyResearchActionProvider : AbstractActionProvider {
		[SerializeField] private string _buySoundKey;
		[SerializeField] private ResearchCategory[] _categories;
		[SerializeField] private ResearchStack[] _stacks;

		private DiContainer _container;
		private IClientSettings _clientSettings;
		private ICommonAdventureFacade _adventureFacade;

		/// <summary>
		/// Returns a copy, so callers cannot reorder or replace entries in the serialized array.
		/// </summary>
		public ResearchCategory[] Categories => _categories.ToArray();

		public ResearchTypes[] GetAll() {
			var all = new List<ResearchTypes>();
			if (_categories != null) {
				foreach (var category in _categories) {
					if (category != null) {
						all.AddRange(category.GetAll());
					} else {
						Debug.LogError($"{name} has a null research category!");
					}
				}
			}
			var singleResearches = new List<ResearchTypes>();
			if (_stacks != null) {
				foreach (ResearchStack stack in _stacks) {
					if (stack != null) {
						singleResearches.AddRange(stack.GetAll());
					} else {
						Debug.LogError($"{name} has a null research stack!");
					}
				}
			}
			// Union drops repeats, so a research listed in both a category and a stack appears
			// once.
			return all.Union(singleResearches).Distinct().ToArray();
		}

		public override IGameAction[] GetMapEntityActions(DiContainer container, IMapEntity mapEntity) {
			this._container = container;
			_clientSettings = _container.Resolve <IClientSettings>();
			_adventureFacade = _container.Resolve <ICommonAdventureFacade>();
			var actions = new List<IGameAction>();
			// A pillaged entity gets no research actions, only an empty array.
			if (mapEntity.GetIsPillaged()) {
				return actions.ToArray();
			}
			foreach (var category in _categories) {
				actions.AddRange(category.GetActions(mapEntity.Id, CheckDefinition));
			}
			var usedIndexes = actions.Select(x => x.ActionHUDIndex).Distinct();
			// Example: if category actions use slots 0, 2 and 3, the free slots are [1, 4, 5]; the
			// first three stacks that yield a definition take 1, 4 and 5, and a fourth throws.
			int[] freeIndexes = Enumerable.Range(0, 6).Where(x => !usedIndexes.Contains(x)).ToArray();
			int freeIndex = 0;
			foreach (ResearchStack stack in _stacks) {
				if (stack.TryGet(mapEntity.Id, CheckDefinition, out ResearchDefinition definition)) {
					if (freeIndex >= freeIndexes.Length) {
						throw new System.Exception($"Research action provider ({name}) tried to add a research stack but there were no more free slots {freeIndex}/{freeIndexes.Length}");
					}
					actions.Add(new BuyResearchAction(mapEntity.Id, definition, freeIndexes[freeIndex], _buySoundKey));
					freeIndex++;
				}
			}

			foreach (IGameAction action in actions) {
				container.Inject(action);
			}
			return actions.ToArray();
		}

		/// <summary>
		/// Validator for ResearchStack.TryGet. (false, false) stops at this tier when the research
		/// is outside the content profile or banned for the owner. (false, true) means the research
		/// is already owned, so the stack moves to its next tier. (true, true) offers this
		/// definition.
		/// </summary>
		private (bool isValid, bool allowGoToNextTier) CheckDefinition(ResearchDefinition definition, int mapEntityId) {
			if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(definition.ContentProfile)) {
				return (false, false);
			}
			// Ownership is checked before the ban, so a banned research the entity already has
			// still lets the stack move on to its next tier.
			if (_adventureFacade.Research.GetGlobalAndLocal(_adventureFacade.MapEntities.GetOwningTeamId(mapEntityId), mapEntityId, true).Select(state => state.Type).Contains((ResearchTypes)definition.Id)) {
				return (false, true);
			}
			int ownerTeamId = _adventureFacade.MapEntities.GetOwningTeamId(mapEntityId);
			if (_adventureFacade.Teams.IsBanned(ownerTeamId, definition.ResearchType)) {
				return (false, false);
			}
			return (true, true);
		}
	}
}
