/*
 * Tracks AI resource amounts split into budget areas, with one Entry per area holding a resource
 * state. The constructor seeds an empty entry for every BudgetArea value. Add merges resources
 * into the entry for an area, or appends a new entry if none exists, and Get reads an area back.
 * Clear removes entries instead of zeroing them, so a cleared area has to be added again before
 * Get can find it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class AiBudget
    {
        public enum BudgetArea
        {
            Building,
            Army,
            Misc,
            All,
        }

        public List<Entry> Entries { get => _entries; }
        [SerializeField] List<Entry> _entries = new List<Entry>();

        public AiBudget()
        {
            // Initialize the budget entries
            foreach (var area in (BudgetArea[])Enum.GetValues(typeof(BudgetArea)))
            {
                // The four enum values give four entries, each starting from a new
                // TeamResourcesState.
                Add(new Entry(area, new TeamResourcesState()));
            }
        }

        public void Add(BudgetArea area, TeamResourcesState resources)
        {
            Add(new Entry(area, resources));
        }

        /// <summary>
        /// Adds the resources from the new entry to the correct category.
        /// If no entry exists for the given category it will be added
        /// </summary>
        /// <param name="entryToAdd"></param>
        public void Add(Entry entryToAdd)
        {
            // Example: adding 5 gold to Army when Army holds 10 gold leaves a single Army entry
            // with 15. The added entry's own state object is not kept.
            bool foundAndAdded = false;
            foreach (var entry in Entries)
            {
                if (entry.Area == entryToAdd.Area)
                {
                    CombineEntries(entry, entryToAdd);

                    foundAndAdded = true;
                    break;
                }
            }

            if (foundAndAdded == false)
            {
                // When no entry matches, the passed entry object itself is stored, so its resource
                // state is shared with the caller.
                Entries.Add(entryToAdd);
            }
        }

        private void CombineEntries(Entry existingEntry, Entry entryToAdd)
        {
            foreach (var addedResource in entryToAdd.Resources.GetAllResources())
            {
                existingEntry.Resources.AddResource(addedResource.Type, addedResource.Amount);
            }
        }

        public ITeamResourcesState Get(BudgetArea area)
        {
            // First throws when no entry has this area, for example after Clear.
            return Entries.First(e => e.Area == area).Resources;
        }

        public void Clear()
        {
            Entries.Clear();
        }

        public void Clear(BudgetArea area)
        {
            Entries.RemoveAll(e => e.Area == area);
        }

        [Serializable]
        public class Entry
        {
            BudgetArea _area;
            ITeamResourcesState _resourceState;

            public BudgetArea Area { get { return _area; } }
            public ITeamResourcesState Resources { get { return _resourceState; } }

            public Entry(BudgetArea area, ITeamResourcesState resources)
            {
                _area = area;
                _resourceState = resources;
            }
        }
    }
}   
