/*
 * Holds an ordered list of research definitions that act as tiers. TryGet asks the validator about
 * each tier from the first: it returns the first valid one, moves past entries the validator lets
 * it skip, and stops at the first entry that allows neither. GetTier and Contains share a linear
 * search by research type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.GameActions {
	[CreateAssetMenu(menuName = "Research/GameActions/MapEntities/Research Stack", fileName = "ResearchStack")]
	public class ResearchStack : ScriptableObject {
		[SerializeField] private string _nameKey = "Research/NoName";
		[SerializeField] private string _descriptionKey = "Research/NoName/Description";
		[SerializeField] private List<ResearchDefinition> _research = new List<ResearchDefinition>();
		[SerializeField] private Sprite _icon;

		public string NameKey => _nameKey;
		public string DescriptionKey => _descriptionKey;
		public Sprite Icon => _icon;

		public ResearchTypes[] GetAll() {
			return _research.Select(x => (ResearchTypes)x.Id).ToArray();
		}

		public List<ResearchDefinition> Definitions => _research.ToList();

		public bool Contains(ResearchTypes researchType) {
			return GetDefinition(researchType).definition != null;
		}

		/// <summary>
		/// Tiers count from 1: the first definition is tier 1, and 0 means the type is not in the
		/// stack.
		/// </summary>
		public int GetTier(ResearchTypes researchType) {
			return GetDefinition(researchType).index;
		}

		private (ResearchDefinition definition, int index) GetDefinition(ResearchTypes researchType) {
			for (var i = 0; i < _research.Count; i++) {
				ResearchDefinition researchDefinition = _research[i];
				if (researchDefinition.ResearchType == researchType) {
					return (researchDefinition, i + 1);
				}
			}
			return (null, 0);
		}

		/// <summary>
		/// Example: with tiers A, B and C, where A is owned (false, true) and B is valid, TryGet
		/// returns B; if B were banned (false, false), it would return false without checking C.
		/// </summary>
		public bool TryGet(int mapEntityId, Func<ResearchDefinition, int, (bool isValid, bool allowGoToNextTier)> validator, out ResearchDefinition definition) {
			foreach (ResearchDefinition item in _research) {
				(bool isValid, bool allowGoToNextTier) = validator(item, mapEntityId);
				if (isValid) {
					definition = item;
					return true;
				}
				if (!allowGoToNextTier) {
					break;
				}
			}
			definition = null;
			return false;
		}
	}
}
