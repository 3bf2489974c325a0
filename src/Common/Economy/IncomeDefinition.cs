/*
 * Describes an income as a list of resource entries plus a list of troop grants. Adding a resource
 * can either merge into an existing entry or append a new one, and amounts are always read back as
 * a sum over entries. GetCopy builds an independent copy through each element's Copy method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace SongsOfConquest.Common.Economy
{
    [Serializable]
    public class TroopIncome
    {
        public TroopReference Reference;
        public List<ResearchTypes> RequiredResearch = new List<ResearchTypes>();
        public int InitialInstantIncome;
        
        /// <summary>
        /// RequiredResearch gets a new list, so editing the copy's list does not affect the source.
        /// </summary>
        public TroopIncome Copy() => new TroopIncome
        {
            Reference = Reference,
            RequiredResearch = new List<ResearchTypes>(RequiredResearch),
            InitialInstantIncome = InitialInstantIncome
        };
    }

    [Serializable]
    public class IncomeDefinition
    {
        [Header("Resources")]
        [SerializeField]
        private List<Resource> _resources = new List<Resource>();

        [Header("Troops")]
        [SerializeField]
        private List<TroopIncome> _troopIncomes = new List<TroopIncome>();

        /// <summary>
        /// Keeps the given lists themselves rather than copies, so later changes made by the caller
        /// show up here.
        /// </summary>
        public IncomeDefinition(List<Resource> resources, List<TroopIncome> troops)
        {
            _resources = resources;
            _troopIncomes = troops;
        }

        /// <summary>
        /// Each access builds a new array, so edits to the array do not reach the stored list.
        /// </summary>
        public Resource[] Resources => _resources.ToArray();

        public TroopIncome[] Troops => _troopIncomes.ToArray();

        public void AddResource(ResourceType resourceType, int amount, bool mergeResources = false)
        {
            if (amount == 0)
            {
                return;
            }

            var existingResource = _resources.FirstOrDefault(x => x.Type == resourceType);
            // Merging goes into the first entry of that type; without merging, a type can appear
            // several times. For example, adding Gold 5 twice without merging gives two entries,
            // and GetAmount returns 10.
            if (mergeResources && existingResource != null)
            {
                existingResource.Amount += amount;
                return;
            }

            _resources.Add(new Resource(resourceType, amount));
        }
        public int GetAmount(ResourceType resourceType) =>
            _resources.Where(x => x.Type == resourceType).Sum(x => x.Amount);

        public IncomeDefinition GetCopy()
        {

            var resource = _resources.Select(x => x.Copy()).ToList();
            var troops = _troopIncomes.Select(x => x.Copy()).ToList();
            return new IncomeDefinition(resource, troops);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Entries with a zero amount and troops with size 0 are left out of the text.
            if (Resources != null)
            {
                for (int i = 0; i < Resources.Length; i++)
                {
                    var resource = Resources[i];
                    if (resource.Amount != 0)
                    {
                        sb.Append($"[{resource.Amount} {resource.Type}]");
                    }
                }
            }

            if (Troops != null)
            {
                foreach (var troop in Troops)
                {
                    if (troop.Reference.Size != 0)
                    {
                        sb.Append($"[f:{troop.Reference.FactionIndex} u: {troop.Reference.UnitIndex} t:{troop.Reference.UpgradeType} size:{troop.Reference.Size}]");
                    }
                }
            }

            return sb.ToString();
        }
    }
}
