/*
 * Answers artifact queries for game logic: definitions and power levels come from the lookup, live
 * artifact states come from the provider's list, and market prices come from game config values.
 * Add and Remove change that list and then raise OnArtifactChanged with the affected id, so
 * listeners can refresh. Equipped-slot queries turn an ArtifactSlot into one or more InventorySlot
 * filters over the same list and join the results. Sell values and same-team buy prices are
 * derived from the buy price, so every price ends in either a configured cost or the power-level
 * formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    
    public class ArtifactFacade : IArtifactFacade
    {
        readonly IArtifactLookup _lookup;
        /// <summary>
        /// Derived classes can reach the artifact list directly through this field; changes made
        /// that way bypass Add and Remove and so skip the event raised there.
        /// </summary>
        protected readonly IArtifactProvider _provider;
        readonly IGameConfig _gameConfig;
        public ArtifactFacade(IArtifactLookup lookup, IArtifactProvider provider, IGameConfig gameConfig)
        {
            _lookup = lookup;
            _provider = provider;
            _gameConfig = gameConfig;
        }

        /// <summary>
        /// Raised after Add and Remove with the artifact id; it is null when nobody subscribed,
        /// hence the null-conditional calls.
        /// </summary>
        public Action<int> OnArtifactChanged { get; set; }

        public IArtifactDataDefinition GetDataFor(IArtifactState state)
        {
            return GetDataFor(state.Type);
        }

        public IArtifactDataDefinition GetDataFor(ArtifactTypes type)
        {
            return _lookup.GetDefinition(type);
        }

        public int Count => _provider.Artifacts.Count;
        public IReadOnlyList<IArtifactState> All => _provider.Artifacts;
        /// <summary>
        /// Linear search over the list; returns null when no artifact has the id.
        /// </summary>
        public IArtifactState Get(int id) => _provider.Artifacts.FirstOrDefault(x => x.Id == id);

        public void Add(IArtifactState state)
        {
            _provider.Artifacts.Add(state);
            OnArtifactChanged?.Invoke(state.Id);
        }

        public void Remove(int id)
        {
            // When the id is unknown, Get yields null and that null is passed to the list's
            // Remove; the event is still raised with the requested id.
            _provider.Artifacts.Remove(Get(id));
            OnArtifactChanged?.Invoke(id);
        }

        public IArtifactState[] GetForOwner(int ownerId)
        {
            // This overload requires IsAssigned and ignores the slot, while the slot overload
            // below does not check IsAssigned.
            return _provider.Artifacts.Where(x => x.IsAssigned && x.OwnerId == ownerId).ToArray();
        }

        public IArtifactState[] GetForOwner(int ownerId, InventorySlot slot)
        {
            return _provider.Artifacts.Where(state => state.OwnerId == ownerId && state.EquippedInSlot == slot).ToArray();
        }

        /// <summary>
        /// Maps a definition slot category to the inventory slots it can occupy and returns the
        /// owner's artifacts there, main hand before off hand and trinkets in slot order 1 to 3;
        /// any slot not listed yields an empty array.
        /// </summary>
        public IArtifactState[] GetEquippedArtifactsFromSlot(ArtifactSlot slot, int ownerId)
        {
            switch (slot)
            {
                case ArtifactSlot.MainHand:
                    return GetForOwner(ownerId, InventorySlot.MainHand);
                case ArtifactSlot.BothHands:
                    {
                        var first = GetForOwner(ownerId, InventorySlot.MainHand);
                        var second = GetForOwner(ownerId, InventorySlot.OffHand);
                        // Returns the shared empty array instead of allocating when both hands are
                        // empty.
                        if (first.Length == 0 && second.Length == 0)
                        {
                            return Array.Empty<IArtifactState>();
                        }

                        var both = new IArtifactState[first.Length + second.Length];
                        int index = 0;
                        
                        foreach (var state in first)
                        {
                            both[index] = state;
                            index++;
                        }
                        
                        foreach (var state in second)
                        {
                            both[index] = state;
                            index++;
                        }

                        return both;
                    }
                // The off hand counts as filled by a main-hand artifact whose definition slot is
                // BothHands, and then the main-hand result is returned instead of the off-hand
                // one. Only the first main-hand artifact's definition is checked.
                case ArtifactSlot.OffHand:
                    {
                        var main = GetForOwner(ownerId, InventorySlot.MainHand);
                        // Property pattern: true for a null or an empty array.
                        if (main is not { Length: >= 1 })
                        {
                            return GetForOwner(ownerId, InventorySlot.OffHand);
                        }
                        
                        if (GetDataFor(main.First()).Slot != ArtifactSlot.BothHands)
                        {
                            return GetForOwner(ownerId, InventorySlot.OffHand);
                        }
                        return main;
                    }
                // Returns whichever hand is non-empty without copying; only when both hands hold
                // artifacts is a new combined array built.
                case ArtifactSlot.AnyHand:
                    {
                        var main = GetForOwner(ownerId, InventorySlot.MainHand);
                        var second = GetForOwner(ownerId, InventorySlot.OffHand);    
                        if (main is not {Length: >= 1})
                        {
                            return second;
                        }
                        
                        if (second is not {Length: >= 1})
                        {
                            return main;
                        }

                        var both = new IArtifactState[main.Length + second.Length];
                        int index = 0;
                        
                        foreach (var state in main)
                        {
                            both[index] = state;
                            index++;
                        }
                        
                        foreach (var state in second)
                        {
                            both[index] = state;
                            index++;
                        }

                        return both;
                    }
                // Any trinket request, including a specific numbered one, returns the contents of
                // all three trinket slots.
                case ArtifactSlot.AnyTrinket:
                case ArtifactSlot.Trinket1:
                case ArtifactSlot.Trinket2:
                case ArtifactSlot.Trinket3:
                    {
                        var first = GetForOwner(ownerId, InventorySlot.Trinket1);
                        var second = GetForOwner(ownerId, InventorySlot.Trinket2);
                        var third = GetForOwner(ownerId, InventorySlot.Trinket3);
                        if (first.Length == 0 && second.Length == 0 && third.Length == 0)
                        {
                            return Array.Empty<IArtifactState>();
                        }

                        var both = new IArtifactState[first.Length + second.Length + third.Length];
                        int index = 0;
                        
                        foreach (var state in first)
                        {
                            both[index] = state;
                            index++;
                        }
                        
                        foreach (var state in second)
                        {
                            both[index] = state;
                            index++;
                        }
                        
                        foreach (var state in third)
                        {
                            both[index] = state;
                            index++;
                        }

                        return both;
                    }
                case ArtifactSlot.Chest:
                    return GetForOwner(ownerId, InventorySlot.Chest);
                case ArtifactSlot.Feet:
                    return GetForOwner(ownerId, InventorySlot.Feet);
                case ArtifactSlot.Hands:
                    return GetForOwner(ownerId, InventorySlot.Hands);
                case ArtifactSlot.Head:
                    return GetForOwner(ownerId, InventorySlot.Head);
            }

            return Array.Empty<IArtifactState>();
        }

        /// <summary>
        /// Prices are expressed in gold only.
        /// </summary>
        Cost CreateCost(int goldValue)
        {
            var cost = new Cost();
            cost.Append(ResourceType.Gold, goldValue);
            return cost;
        }

        public Cost GetArtifactMarketBuyCost(ArtifactTypes artifactType)
        {
            // A per-type configured cost wins when it is positive; 0 is the fallback passed here,
            // so a missing key or a value of 0 or less falls through to the power-level formula.
            int directCost = _gameConfig.TryGetValue<int>($"artifacts.{artifactType}.cost", 0);
            if (directCost > 0)
            {
                return CreateCost(directCost);
            }

            int level = _lookup.GetPowerLevel(artifactType);

            // Price per power level rises in tiers: below 9, 9 to 14, and 15 or more. For example,
            // level 10 with the default 300 costs 10 × 300 = 3000 gold, and level 8 with the
            // default 200 costs 1600.
            int costBase = level < 9
                ? _gameConfig.GetValue("artifactMarkets.pricePerPowerLevel.lowPower", 200)
                : (level < 15
                    ? _gameConfig.GetValue("artifactMarkets.pricePerPowerLevel.mediumPower", 300)
                    : _gameConfig.GetValue("artifactMarkets.pricePerPowerLevel.highPower", 500));

            return CreateCost(level * costBase);
        }

        /// <summary>
        /// Buying a active item by other than the seller costs a lot more.
        /// </summary>
        public Cost GetArtifactMarketBuyCost(IArtifactState artifact, ICommanderState buyer)
        {
            // A buyer on a team other than the seller's pays the full buy price; the seller's own
            // team pays only the sell value, e.g. 900 instead of 3000 with the default multiplier
            // of 0.3.
            if (buyer.TeamId != artifact.MarketSellerTeamId)
            {
                return GetArtifactMarketBuyCost(artifact.Type);
            }

            return GetArtifactMarketSellValue(artifact.Type);
        }

        public Cost GetArtifactMarketSellValue(ArtifactTypes artifactType)
        {
            // Sell value is the buy cost multiplied by this factor, so a configured direct cost
            // also sets the sell value.
            float sellMultiplier = _gameConfig.GetValue("artifactMarkets.sellMultiplier", 0.3f);
            var cost = GetArtifactMarketBuyCost(artifactType);
            cost.Multiply(sellMultiplier);
            return cost;
        }
    }
}
