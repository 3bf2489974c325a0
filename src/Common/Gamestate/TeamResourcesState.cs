/*
 * Holds a team's resource balances as a serialized list of Resource objects, seeded with one
 * zero-amount entry per ResourceType. GetResource returns the stored object for a type and appends
 * a zero entry if the type is missing, so callers change amounts in place on the returned object.
 * The extension methods build affordability checks, deposits and withdrawals on GetResource.
 * Unlike the essence wallet, withdrawing more than the balance throws instead of clamping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Addons;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class TeamResourcesState : ITeamResourcesState
    {
        public TeamResourcesState()
        {
            // The list field initializer has already run, so every enum value is appended at 0 in
            // declaration order.
            foreach (object resourceType in Enum.GetValues(typeof(ResourceType)))
            {
                Resource resource = new Resource((ResourceType)resourceType, 0);
                _resources.Add(resource);
            }
        }
        
        /// <summary>
        /// Results come back in enum order, and a type missing from the list is added as a side
        /// effect.
        /// </summary>
        public List<Resource> GetAllResources()
        {
            return Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>().Select(
                type => GetResource(type)).ToList();
        }

        public Resource Gold => GetResource(ResourceType.Gold);

        public Resource Wood => GetResource(ResourceType.Wood);

        public Resource Stone => GetResource(ResourceType.Stone);
        public Resource AncientAmber => GetResource(ResourceType.AncientAmber);
        
        public Resource Glimmerweave => GetResource(ResourceType.Glimmerweave);
        
        public Resource CelestialOre => GetResource(ResourceType.CelestialOre);

        public Resource GetResource(ResourceType type)
        {
            // A linear search where the first entry with a matching type wins.
            Resource resource = _resources.FirstOrDefault(x => x.Type == type);
            if (resource != null)
            {
                return resource;
            }
            
            // A type absent from the list gets a zero entry that is stored, so later calls return
            // that same object.
            resource = new Resource(type, 0);
            _resources.Add(resource);

            return resource;
        }

        public ITeamResourcesState Copy()
        {
            // The new state makes its own Resource objects in its constructor, and only the
            // amounts are copied into them, so changes to the copy leave this state alone.
            TeamResourcesState otherState = new TeamResourcesState();

            foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
            {
                otherState.GetResource(type).Amount =
                    GetResource(type).Amount;
            }

            return otherState;
        }

        [SerializeField] private List<Resource> _resources = new List<Resource>();
    }

    public static class TeamResourcesStateExtensions
    {
        public static bool CanAffordResource(this ITeamResourcesState teamResourcesState, ResourceType resourceType,int amount)
        {
            // A null state counts as unable to afford anything rather than throwing.
            if (teamResourcesState == null)
            {
                return false;
            }
            return teamResourcesState.GetResource(resourceType).Amount >= amount;
        }
        
        public static bool CanAffordCost(this ITeamResourcesState teamResourcesState, Cost cost)
        {
            // A null cost or null entry list counts as affordable. Each entry is checked on its
            // own against the balance.
            return cost?.CostEntries == null || cost.CostEntries.All(entry => CanAffordResource(teamResourcesState, entry.Type, entry.Amount));
        }

        public static bool CanAffordCosts(this ITeamResourcesState teamResourcesState, IEnumerable<Cost> costs)
        {
            // All costs are appended into one Cost and checked once, instead of each cost being
            // checked separately.
            Cost cost = new Cost();
            foreach (Cost c in costs)
            {
                cost.Append(c);
            }
            return teamResourcesState.CanAffordCost(cost);
        }

        public static int CanAffordCostCount(this ITeamResourcesState teamResourcesState, Cost cost)
        {
            // Integer division already rounds down, so floor changes nothing. With 250 Gold and an
            // entry of 100 Gold the count is 2, and the smallest count across entries is returned.
            return cost.CostEntries.Min(entry =>  (int)Unity.Mathematics.math.floor(teamResourcesState.GetResource(entry.Type).Amount / entry.Amount));
        }

        public static void AddResource(this ITeamResourcesState teamResourcesState, ResourceType type, int amount)
        {
            if (teamResourcesState == null)
            {
                throw new ArgumentNullException(nameof(teamResourcesState));
            }
            
            // There is no lower bound here, so a negative amount can push the balance below zero.
            teamResourcesState.GetResource(type).Amount += amount;
        }

        public static void WithdrawResource(this ITeamResourcesState teamResourcesState, ResourceType type,
            int amount)
        {
            Resource resource = teamResourcesState.GetResource(type);
            // Throws before changing anything when the balance is too small. Withdrawing exactly
            // the balance is allowed and leaves 0.
            if (amount > resource.Amount)
            {
                throw new InvalidOperationException(
                    $"Trying to withdraw too much {type}. Current balance is {resource.Amount} but tried to withdraw {amount}");
            }

            resource.Amount -= amount;
        }

        public static void WithdrawCost(this ITeamResourcesState teamResourcesState, Cost cost)
        {
            if (cost.CostEntries == null)
            {
                return;
            }

            // Entries are withdrawn one by one with no check up front. If a later entry throws,
            // the earlier withdrawals have already been applied.
            foreach (Cost.CostEntry resourceType in cost.CostEntries)
            {
                teamResourcesState.WithdrawResource(resourceType.Type, resourceType.Amount);
            }
        }
    }
}
