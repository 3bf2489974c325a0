/*
 * Represents a price as a list of resource type and amount pairs, with helpers to merge, subtract,
 * clamp, scale, total and format it. Append merges an amount into the first matching entry found
 * from the end of the list. Deduct lowers the first matching entry from the start and floors it at
 * zero. Both methods move the changed entry to the end of the list. SortedCostEntries reorders the
 * stored list itself rather than returning a sorted copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Economy
{
    public static class CostExtensions
    {
        /// <summary>
        /// A null cost, a null list, or a list whose amounts are all zero counts as free; any
        /// nonzero amount, even a negative one, does not.
        /// </summary>
        public static bool IsFree(this Cost cost)
        {
            if (cost?.CostEntries != null)
            {
                foreach (Cost.CostEntry entry in cost.CostEntries)
                {
                    if (entry.Amount != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Lowers this cost's amount of the resource's type to what the resource can cover; a type
        /// the cost does not include is left untouched.
        /// </summary>
        public static void Clamp(this Cost cost, Resource resource, float factor = 1)
        {
            int requiredAmount = cost.GetAmount(resource.Type);
            if (requiredAmount == 0)
            {
                return;
            }

            // For example, with 100 required, 60 held and a factor of 1, newAmount is 60, so 40 is
            // deducted; if the holding covers the cost, nothing is removed.
            int newAmount = Mathf.RoundToInt(Mathf.Min(resource.Amount * factor, requiredAmount));
            int removeAmount = requiredAmount - newAmount;
            if (removeAmount > 0)
            {
                cost.Deduct(resource.Type, removeAmount);
            }
        }
    }

    [System.Serializable]
    public class Cost
    {
        [Serializable]
        public struct CostEntry
        {
            public ResourceType Type;
            public int Amount;
            public CostEntry(ResourceType type, int amount)
            {
                Type = type;
                Amount = amount;
            }
        }

        public List<CostEntry> CostEntries;

        public List<CostEntry> SortedCostEntries
        {
            get
            {
                if (CostEntries is null) return new List<CostEntry>();
                // Sorting happens in place on every read, so reading this property reorders
                // CostEntries and returns that same list instance.
                CostEntries.Sort((a, b) => GetResourceSortValue(a.Type).CompareTo(GetResourceSortValue(b.Type)));
                return CostEntries;
            }
        }

        public static int GetResourceSortValue(ResourceType resourceType)
        {
            // Types that are not listed get 6 and sort after all listed types.
            return resourceType switch
            {
                ResourceType.Gold => 0,
                ResourceType.Stone => 1,
                ResourceType.Wood => 2,
                ResourceType.Glimmerweave => 3,
                ResourceType.AncientAmber => 4,
                ResourceType.CelestialOre => 5,
                _ => 6
            };
        }

        /// <summary>
        /// For example, if Gold 100 is already in the list, Append(Gold, 50) removes it and adds
        /// Gold 150 at the end.
        /// </summary>
        public void Append(ResourceType type, int amount)
        {
            int finalAmount = amount;

            // Init CostEntries in the case that the user has created a blank Cost object
            if (CostEntries is null)
            {
                CostEntries = new List<CostEntry>();
            }

            // Remove all CostEntries that have this resource type starting at end of list, since we will be removing from the list
            for (int i = CostEntries.Count - 1; i >= 0; i -= 1)
            {
                CostEntry entry = CostEntries[i];
                if (entry.Type == type)
                {
                    finalAmount += entry.Amount;
                    CostEntries.RemoveAt(i);

                    // Assume that there will never be a CostEntry with duplicate resource types, so its safe to break
                    break;
                }
            }

            // A merged entry is re-added at the end, so appending changes the order of the list.
            CostEntries.Add(new CostEntry(type, finalAmount));
        }

        public void Append(Cost cost)
        {
            if (cost.CostEntries is null) return;
            for (int i = 0; i < cost.CostEntries.Count; i++)
            {
                CostEntry costEntry = cost.CostEntries[i];
                Append(costEntry.Type, costEntry.Amount);
            }
        }

        /// <summary>
        /// Types that have no entry are ignored, so deducting never creates a new entry.
        /// </summary>
        public void Deduct(ResourceType type, int amount)
        {
            // Init CostEntries in the case that the user has created a blank Cost object
            if (CostEntries is null)
            {
                CostEntries = new List<CostEntry>();
            }

            for (int i = 0; i < CostEntries.Count; i++)
            {
                CostEntry entry = CostEntries[i];
                if (entry.Type == type)
                {
                    // For example, deducting 50 from Wood 30 logs an error and keeps Wood at 0 in
                    // the list.
                    int result = entry.Amount - amount;

                    // We will just flat out clamp the final value at 0 so we can avoid negative calculations
                    if (result < 0)
                    {
                        Debug.LogError("Tried to deduct more resources than what exists from a Cost");
                        result = 0;
                    }

                    // Removing and re-adding moves the updated entry to the end of the list.
                    CostEntries.RemoveAt(i);
                    CostEntries.Add(new CostEntry(type, result));
                    return;
                }
            }
        }

        public void Deduct(Cost cost)
        {
            if (cost.CostEntries is null) return;
            for (int i = 0; i < cost.CostEntries.Count; i++)
            {
                CostEntry costEntry = cost.CostEntries[i];
                Deduct(costEntry.Type, costEntry.Amount);
            }
        }

        public void Multiply(float multiply)
        {
            for (int i = 0; i < CostEntries.Count; i++)
            {
                var entry = CostEntries[i];
                // Each amount is rounded to the nearest integer, for example 100 × 0.75 becomes
                // 75.
                entry.Amount = Mathf.RoundToInt(entry.Amount * multiply);
                // CostEntry is a struct, so the modified copy has to be written back into the
                // list.
                CostEntries[i] = entry;
            }
        }

        public int GetAmount(ResourceType type)
        {
            if (CostEntries is null) return 0;
            // Only the first entry of the type counts, and a type with no entry yields 0 through
            // FirstOrDefault.
            return CostEntries
                .Where(current => current.Type == type)
                .Select(current => current.Amount)
                .FirstOrDefault();
        }

        public int GetNormalizedValue()
        {
            if (CostEntries is null) return 0;
            int value = 0;

            foreach (var costEntry in CostEntries)
            {
                // With no game config, Gold 100 plus Wood 2 gives 100 × 1 + 2 × 100 = 300.
                value += Resource.GetNormalizedResourceValue(costEntry.Type, costEntry.Amount);
            }

            return value;
        }

        /// <summary>
        /// Returns how many times the whole cost can be paid: with Gold 200 and Wood 10 against
        /// Gold 650 and Wood 25, the counts are 3 and 2, so the result is 2. If the cost has no
        /// entries, or only zero amounts, the result is int.MaxValue.
        /// </summary>
        public int GetAffordableAmount(IEnumerable<Resource> resources)
        {
            int lowestCount = int.MaxValue;

            if (CostEntries is null) return lowestCount;

            foreach (var cost in CostEntries)
            {
                if (cost.Amount == 0) continue;

                // Sum up the amount of this resource the civ has
                int sumOfRequired = 0;
                // Several Resource objects of the same type are summed together, and a negative
                // cost amount matches nothing, so its sum stays 0.
                resources.Where(r => cost.Amount > 0 && r.Type == cost.Type).ForEach(r => { sumOfRequired += r.Amount; });

                // Integer division has already truncated the value, so FloorToInt receives a whole
                // number.
                int canBePurchased = Mathf.FloorToInt(sumOfRequired / cost.Amount);

                // If this is the first iteration, set the lowest
                lowestCount = Mathf.Min(lowestCount, canBePurchased);
                // No count can be lower than zero, so the loop stops early.
                if (lowestCount == 0) break;
            }

            return lowestCount;
        }

        public Cost Copy()
        {
            var newCost = new Cost
            {
                CostEntries = new List<CostEntry>()
            };
            // CostEntry is a value type, so the new list holds independent entries.
            newCost.CostEntries.AddRange(CostEntries);
            return newCost;
        }

        public override string ToString()
        {
            // Produces text such as "Cost(Gold(100), Wood(5))", in the list's current order.
            var filteredCosts = CostEntries.Select(x => $"{x.Type}({x.Amount})").ToArray();
            string costsConcatted = string.Join(", ", filteredCosts);
            return $"Cost({costsConcatted})";
        }
    }
}
