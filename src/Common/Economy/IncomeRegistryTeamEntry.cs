/*
 * Stores one team's registered incomes by unique id and totals them on request. RegisterIncome
 * throws on a duplicate id, and UnregisterIncome throws on an unknown one, so ids stay unique
 * within the team. Totals are recomputed from every entry on each call, with nothing cached.
 * Resources are summed by type, and troops are summed per combination of faction, unit and
 * upgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Economy
{
    [Serializable]
    public class IncomeRegistryTeamEntry : IIncomeRegistryTeamEntry
    {
        [SerializeField]
        private int _teamId;
        public int TeamId => _teamId;

        [SerializeField]
        private List<IncomeRegistryEntry> _entries = new List<IncomeRegistryEntry>();
        /// <summary>
        /// Each call returns a new array, but the entry objects in it are the stored ones.
        /// </summary>
        public IncomeRegistryEntry[] AllEntries => _entries.ToArray();

        public IncomeRegistryTeamEntry(int teamId)
        {
            _teamId = teamId;
        }

        public bool HasEntry(int uniqueId)
        {
            // SingleOrDefault would throw if two entries shared an id, and RegisterIncome's check
            // prevents that.
            return _entries.SingleOrDefault(x => x.UniqueId == uniqueId) != null;
        }

        public void RegisterIncome(int uniqueId, IncomeDefinition income, IncomeSourceType incomeType)
        {
            if (HasEntry(uniqueId))
            {
                throw new InvalidOperationException("There is already an income registered with id:" + uniqueId);
            }

            _entries.Add(new IncomeRegistryEntry
            {
                Income = income,
                UniqueId = uniqueId,
                IncomeSourceType = incomeType,
            });
        }

        public void UnregisterIncome(int uniqueId)
        {
            if (!HasEntry(uniqueId))
            {
                throw new InvalidOperationException("There is no income registered with id:" + uniqueId + ". Cannot unregister!");
            }

            // HasEntry has already confirmed that the id exists, so Single finds exactly one
            // entry.
            _entries.Remove(_entries.Single(x => x.UniqueId == uniqueId));
        }

        /// <summary>
        /// For example, entries giving Wood 5 and Wood 3 total Resource(Wood, 8); every entry's
        /// Resources array must be non-null.
        /// </summary>
        public Resource GetIncome(ResourceType type)
        {
            int amount = 0;
            for (int i = 0; i < _entries.Count; i++)
            {
                var entry = _entries[i];
                for (int j = 0; j < entry.Income.Resources.Length; j++)
                {
                    var resource = entry.Income.Resources[j];
                    if (resource.Type != type) continue;

                    amount += resource.Amount;
                }
            }

            // The result is 0 if no entry has this type, and the Resource constructor clamps the
            // total to the maximum for the type.
            return new Resource(type, amount);
        }

        /// <summary>
        /// Adds up sizes across all entries whose troop matches all three keys, and returns a
        /// reference of size 0 if none match.
        /// </summary>
        public TroopReference GetTroopIncome(int factionIndex, int troopIndex, TroopUpgradeType upgradeType)
        {
            int size = 0;
            var validEntries = _entries.Where(x => x.Income.Troops != null && x.Income.Troops.Length > 0).ToList();
            for (int i = 0; i < validEntries.Count; i++)
            {
                var entry = validEntries[i];
                for (int j = 0; j < entry.Income.Troops.Length; j++)
                {
                    var troop = entry.Income.Troops[j].Reference;
                    if (troop.FactionIndex != factionIndex) continue;
                    if (troop.UnitIndex != troopIndex) continue;
                    if (troop.UpgradeType != upgradeType) continue;

                    size += troop.Size;
                }
            }

            return new TroopReference(factionIndex, troopIndex, size, upgradeType);
        }

        public TroopReference[] GetTroopIncome()
        {
            var results = new List<TroopReference>();

            // The set makes each combination get totaled only once: unit 2 of faction 0 in two
            // entries with sizes 4 and 6 yields one reference of size 10.
            var combinations = new HashSet<(int, int, TroopUpgradeType)>();
            foreach (var entry in _entries)
            {
                if (entry.Income.Troops != null && entry.Income.Troops.Length > 0)
                {
                    foreach (var troopIncome in entry.Income.Troops)
                    {
                        var tuple = (troopIncome.Reference.FactionIndex, troopIncome.Reference.UnitIndex, troopIncome.Reference.UpgradeType);
                        if (!combinations.Contains(tuple))
                        {
                            combinations.Add(tuple);
                            var total = GetTroopIncome(tuple.Item1, tuple.Item2, tuple.Item3);
                            // Combinations whose total size is zero are left out of the result.
                            if (total.Size > 0) results.Add(total);
                        }
                    }
                }
            }

            return results.ToArray();
        }
    }
}
