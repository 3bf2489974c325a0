/*
 * Groups research stacks under a category and turns them into buy actions for one map entity. Each
 * stack's position in the list becomes its action's HUD index, so the order in the asset decides
 * where buttons go. A stack that yields no definition leaves its index unused. The actions come
 * back uninjected, so the caller must inject them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Research;
using UnityEngine;

namespace SongsOfConquest.Common.GameActions {
	[CreateAssetMenu(fileName = "ResearchCategory", menuName = "Research/GameActions/MapEntities/Research Category")]
	public class ResearchCategory : GameActionCategoryDefinition {
		[SerializeField] private List<ResearchStack> _stacks = new List<ResearchStack>();
		public string buySoundKey;

		public List<ResearchStack> Stacks => _stacks.ToList();

		public ResearchTypes[] GetAll() {
			return _stacks.SelectMany(x => x.GetAll()).ToArray();
		}

		public BuyResearchAction[] GetActions(int mapEntityId, Func<ResearchDefinition, int, (bool isValid, bool allowGoToNextTier)> validator) {
			var actions = new List<BuyResearchAction>();
			for (int i = 0; i < _stacks.Count; i++) {
				if (_stacks[i].TryGet(mapEntityId, validator, out ResearchDefinition definition)) {
					BuyResearchAction action = new BuyResearchAction(mapEntityId, definition, i, buySoundKey);
					actions.Add(action);
				}
			}
			return actions.ToArray();
		}
	}
}
