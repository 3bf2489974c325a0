/*
 * Builds random armies: a commander taken from a faction's wielders, plus troop stacks whose sizes
 * are bought from a gold budget. The public Create overloads fill in a faction, a tier list and
 * upgrade types, then all lead to the full Create, which seeds Unity's global random generator and
 * calls CreateTroops. CreateTroops gives each stack a growing share of the remaining gold through
 * CreateTroop, then tops stacks up one unit at a time with what is left. Reseeding with a fixed
 * seed lets the same seed repeat the same random draws.
 */
using System;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Gamestate.Unit;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using ModestTree;
using UnityEngine;

namespace SongsOfConquest.Common.Army
{
    public class ArmyFactory : IArmyFactory
    {
        private IFactionLookup _factionLookup;
        private IClientSettings _clientSettings;
        private readonly IWielderLookup _wielderLookup;

        public ArmyFactory(IFactionLookup factionLookup, IClientSettings clientSettings, IWielderLookup wielderLookup)
        {
            _factionLookup = factionLookup ?? throw new ArgumentNullException("factionLookup");
            _clientSettings = clientSettings ?? throw new ArgumentNullException("clientSettings");
            _wielderLookup = wielderLookup ?? throw new ArgumentNullException(nameof(wielderLookup));
        }

        public ArmyReference Create(int maxCost, int numberOfTroops)
        {
            var randomFaction = GetRandomFactionIndex();
            var allowedTiers = new MinMax(0, 99);
            return Create(maxCost, randomFaction, allowedTiers, numberOfTroops);
        }
        
        public ArmyReference Create(int maxCost, int numberOfTroops, TroopUpgradeType[] allowedUpgradeTypes)
        {
            var randomFaction = GetRandomFactionIndex();
            var allowedTiers = new List<int>();
            // The list holds tiers 0 through 98.
            for (var i = 0; i < 99; i++)
            {
                allowedTiers.Add(i);
            }
            return Create(maxCost, randomFaction, allowedTiers.ToArray(), numberOfTroops, allowedUpgradeTypes);
        }

        /// <summary>
        /// Collects the indexes of factions that are not index 0, are fully playable and are in the
        /// active debug content profile, then returns one of them at random. At least one faction
        /// must qualify, because the result is read from that filtered list.
        /// </summary>
        public int GetRandomFactionIndex()
        {
            var factionIndicies = new List<int>();
            
            for (var i = 0; i < _factionLookup.FactionCount; i++)
            {
                var faction = _factionLookup.GetFaction(i);
                if (faction.FactionIndex != 0 && faction.FullyPlayable && _clientSettings.Debug.ContentProfile.IsIncludedInProfile(faction.ContentProfile))
                {
                    factionIndicies.Add(i);
                }
            }
            
            return factionIndicies[UnityEngine.Random.Range(0, factionIndicies.Count)];
        }

        public ArmyReference Create(int maxCost, int factionIndex, int numberOfTroops)
        {
            var allowedTiers = new MinMax(0, 99);
            return Create(maxCost, factionIndex, allowedTiers, numberOfTroops);
        }
        
        public ArmyReference Create(int maxCost, MinMax allowedTiers, int numberOfTroops)
        {
            // This draws from every faction index, including 0, without the playability or profile
            // filter used by GetRandomFactionIndex.
            var factionIndex = UnityEngine.Random.Range(0, _factionLookup.FactionCount);
            return Create(maxCost, factionIndex, allowedTiers, numberOfTroops);
        }
        
        /// <summary>
        /// Turns the range into an explicit tier list and passes a one-element upgrade array that
        /// holds the enum's default value.
        /// </summary>
        public ArmyReference Create(int maxCost, int factionIndex, MinMax allowedTiers, int numberOfTroops)
        {
            var allowed = new List<int>();
            var diff = allowedTiers.max - allowedTiers.min;
            // The list runs from min up to max - 1: MinMax(2, 5) gives tiers 2, 3 and 4.
            for (var i = 0; i < diff; i++)
            {
                allowed.Add(allowedTiers.min + i);
            }
            return Create(maxCost, factionIndex, allowed.ToArray(), numberOfTroops, new TroopUpgradeType[1]);
        }
        
        /// <summary>
        /// A seed of -1 is replaced by a time-based one, and that same seed is passed on so
        /// CreateTroops reseeds identically.
        /// </summary>
        public ArmyReference Create(int maxCost, int factionIndex, int[] allowedTiers, int numberOfTroops, TroopUpgradeType[] allowedUpgradeTypes, int randomSeed = -1)
        {
            randomSeed = FixRandomSeed(randomSeed);
            UnityEngine.Random.InitState(randomSeed);
            
            // The commander pick uses the seed clamped to at least 1 and cast to uint, so any seed
            // of 0 or below picks as seed 1.
            var item = _wielderLookup.GetByFaction(factionIndex).Random((uint) Mathf.Max(1, randomSeed));

            return new ArmyReference
            {
                Troops = CreateTroops(maxCost, factionIndex, allowedTiers, numberOfTroops, allowedUpgradeTypes, randomSeed),
                Commander = new CommanderReference(item.UniqueName),
            };
        }

        /// <summary>
        /// Returns nine slots, so numberOfTroops must not exceed 9, and slots past it keep their
        /// default value. allowedTiers and allowedUpgradeTypes must not be empty, because each
        /// stack indexes them at random.
        /// </summary>
        public TroopReference[] CreateTroops(int maxCost, int factionIndex, int[] allowedTiers, int numberOfTroops, TroopUpgradeType[] allowedUpgradeTypes, int randomSeed = -1)
        {
            randomSeed = FixRandomSeed(randomSeed);
            UnityEngine.Random.InitState(randomSeed);
            
            // Each stack may use units from this first listed tier up to its own randomly drawn
            // tier.
            var lowestTier = allowedTiers.Length > 0 ? allowedTiers[0] : 0;
            var troopRefs = new TroopReference[9];
            var leftoverMaxGold = maxCost;
            for (var i = 0; i < numberOfTroops; i++)
            {
                // Later stacks claim a larger share of what is left. With 3 troops, i = 0 draws a
                // ratio in [0.1, 0.2], i = 1 in [0.15, 0.4] and i = 2 in [0.2, 0.6]. With 1000
                // gold left, a ratio of 0.15 allows 150.
                var t = i / (float) numberOfTroops;
                var lower = Mathf.Lerp(0.1f, 0.25f, t);
                var upper = Mathf.Lerp(0.2f, 0.8f, t);
                
                var thisTroopGoldRatio = UnityEngine.Random.Range(lower, upper);
                thisTroopGoldRatio = Mathf.Clamp(thisTroopGoldRatio, 0.1f, 1.0f);
                var thisMaxGoldCost = Mathf.FloorToInt(leftoverMaxGold * thisTroopGoldRatio);

                var allowedTier = allowedTiers[UnityEngine.Random.Range(0, allowedTiers.Length)];
                var allowedUpgradeType = allowedUpgradeTypes[UnityEngine.Random.Range(0, allowedUpgradeTypes.Length)];
                var thisTroopRef = CreateTroop(thisMaxGoldCost, new MinMax(lowestTier, allowedTier), factionIndex, allowedUpgradeType);
                troopRefs[i] = new TroopReference(thisTroopRef.FactionIndex, thisTroopRef.UnitIndex, thisTroopRef.Size, thisTroopRef.UpgradeType);
                // Subtracts what the stack actually costs, not its budget. For a positive unit
                // cost, the floored size keeps this at or under the budget.
                leftoverMaxGold -= thisTroopRef.Size * _factionLookup.GetUnit(thisTroopRef).Cost.GetNormalizedValue();
            }

            // Spends the remaining gold round-robin: each pass adds one unit to every stack that
            // can still afford one. The loop ends after a pass in which no stack could.
            var added = false;
            do
            {
                added = false;
                for (var i = 0; i < numberOfTroops; i++)
                {
                    var origTroopRef = troopRefs[i];
                    // A size-1 reference makes the looked-up cost that of one unit.
                    var unitCost = _factionLookup.GetUnit(new TroopReference(origTroopRef, 1)).Cost
                        .GetNormalizedValue();
                    if (unitCost <= leftoverMaxGold)
                    {
                        troopRefs[i] = new TroopReference(origTroopRef.FactionIndex, origTroopRef.UnitIndex,
                            origTroopRef.Size + 1, origTroopRef.UpgradeType);
                        added = true;
                        leftoverMaxGold -= unitCost;
                    }
                }
            } while (added);
            
            // The unused slots past numberOfTroops are shuffled along with the filled ones.
            troopRefs.Shuffle();
            
            return troopRefs;
        }

        /// <summary>
        /// -1 means no seed was given. The current millisecond (0 to 999) times 123456 gives a seed
        /// from 0 to 123332544.
        /// </summary>
        private int FixRandomSeed(int seed)
        {
            if (seed == -1)
            {
                seed = System.DateTime.Now.Millisecond * 123456;
            }

            return seed;
        }

        /// <summary>
        /// The candidate pool is the faction's units that are not excluded from the random troop
        /// pool, minus the faction's ballista troop when there is one.
        /// </summary>
        public TroopReference CreateTroop(float maxGoldCost, MinMax tierRange, int factionIndex, TroopUpgradeType upgradeType = TroopUpgradeType.Vanilla)
        {
            var bowTroop = _factionLookup.GetUnit(_factionLookup.GetBallistaTroopForFaction(factionIndex));
            
            var allAvailableUnits = _factionLookup.GetAllUnits(factionIndex).Where(x => !x.IsExcludedFromRandomTroopPool);

            if (bowTroop != null)
            {
                allAvailableUnits = allAvailableUnits.Except(bowTroop).ToList();
            }
            
            return CreateTroop(maxGoldCost, tierRange, allAvailableUnits, upgradeType);
        }

        private TroopReference CreateTroop(float maxGoldCost, MinMax tierRange, IEnumerable<IUnitDefinition> allAvailableUnits, TroopUpgradeType upgradeType = TroopUpgradeType.Vanilla)
        {
            // With no candidates, this returns an empty stack: faction 1, unit 0, size 0.
            if (!allAvailableUnits.Any())
            {
                return new TroopReference(1, 0, 0, TroopUpgradeType.Vanilla);
            }

            var goodTroops = allAvailableUnits.Where(x => x.Tier <= tierRange.max && x.Tier >= tierRange.min).ToList();
            
            // If no candidate lies in the tier range, the first candidate is used whatever its
            // tier. The size is the budget divided by one unit's cost, floored: 150 gold at 40 per
            // unit gives 3.
            var unitDefinition = goodTroops.Count > 0 ? goodTroops[UnityEngine.Random.Range(0, goodTroops.Count)] : allAvailableUnits.FirstOrDefault();
            return new TroopReference(unitDefinition.FactionIndex, unitDefinition.UnitIndex,
                UnityEngine.Mathf.FloorToInt(maxGoldCost / unitDefinition.Cost.GetNormalizedValue()), upgradeType);
        }
    }
}
