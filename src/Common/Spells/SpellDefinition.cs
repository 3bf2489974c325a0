/*
 * A spell asset that holds its cost entries, name and description keys, icon and a list of tiers,
 * and answers questions about those tiers. Cost hands out a copied list, while Tiers exposes the
 * live one. ConvertedCost and LowestAvailableTier rescan their lists on every read, and
 * GetHighestAvailableTier picks the top tier whose skill requirements a given commander meets.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Spells {
    [CreateAssetMenu(fileName = "NewSpellDefinition", menuName = "Commanders/Spell/Spell Definition")]
    public class SpellDefinition : ManifestableObject, ISpellDefinition
    {
        public List<SpellCostEntry> _cost = new List<SpellCostEntry>();
        /// <summary>
        /// Returns a new list on every call, so adding or removing entries on the result leaves
        /// _cost unchanged.
        /// </summary>
        public List<SpellCostEntry> Cost
        {
            get
            {
                return _cost.ToList();
            }
        }
        public int ConvertedCost
        {
            get
            {
                // Sums every entry's Amount, and an empty cost gives 0; for example, entries of 2
                // and 3 give 5.
                return _cost.Sum(ce => ce.Amount);
            }
        }
        public int LowestAvailableTier
        {
            get
            {
                // Skill requirements are ignored here, and with no tiers the starting int.MaxValue
                // is returned unchanged.
                int lowestAvailableTier = int.MaxValue;
                for (int k = 0, kT = Tiers.Count; k < kT; k++) {
                    SpellTier spellTier = Tiers[k];
                    if (spellTier.Tier < lowestAvailableTier) {
                        lowestAvailableTier = spellTier.Tier;
                    }
                }
                return lowestAvailableTier;
            }
        }

        public List<SpellTier> _tiers = new List<SpellTier>();
        public string _nameKey;
        public string _descriptionKey;
        public Sprite _icon;

        public string NameKey {
            get { return _nameKey; }
        }

        public string DescriptionKey {
            get { return _descriptionKey; }
        }

        public List<SpellTier> Tiers {
            get { return _tiers; }
        }

        public Sprite Icon {
            get { return _icon; }
        }

        public SpellTier GetHighestAvailableTier(ICommanderState commander)
        {
            // Find the highest Tier after checking the skill requirements, or null if none of them are valid
            SpellTier bestTier = null;
            // Because best starts at 0, tiers numbered 0 or below are never chosen, and a later
            // tier with an equal Tier does not replace an earlier one. For example, tiers 1, 2 and
            // 3 where only tier 3's skills are unmet return tier 2.
            int best = 0;
            foreach (var spellTier in _tiers)
            {
                if(spellTier.Tier > best)
                {
                    // Each required skill must be matched by a commander skill with the same Skill
                    // and an equal or higher Level. A tier with no requirements always passes.
                    var allValid = spellTier._requiredCommanderSkills.All(rcs => commander.Skills.Any(s=> s.Skill == rcs.Skill && s.Level >= rcs.Level));
                    if (allValid == false) { continue; }

                    bestTier = spellTier;
                    best = spellTier.Tier;
                }
            }
            return bestTier;
        }
    }
}
