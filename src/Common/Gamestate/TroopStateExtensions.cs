/*
 * Extension helpers for troop state: liveness, ranged/melee and capacity checks, plus routines
 * that combine troop references so that matching units become one entry with a summed size.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;
using UnityEngine.Serialization;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Gamestate
{
    public static class TroopStateExtensions
    {
        public static bool GetIsAlive(this ICommonTroopState troop)
        {
            // A troop counts as alive only while its size is positive; a size of 0 or below is
            // dead.
            return troop.Stats.Size > 0;
        }

        public static bool GetIsRanged(this ICommonTroopState troop)
        {
            // Reads the base ranged offense, not a modified value, so a troop is ranged only when
            // its unmodified ranged offense is above zero. GetIsMelee is just the negation.
            return troop.Stats.RangedAttack.Offense.OriginalValue > 0 ;
        }

        public static bool GetIsMelee(this ICommonTroopState troop)
        {
            return !troop.GetIsRanged();
        }

        /// <summary>
        /// Turns each troop into a reference carrying its current size, then merges them with
        /// MergeTroopRefs.
        /// </summary>
        public static List<TroopReference> MergeTroopsIntoRefs(this IEnumerable<ITroopState> troops)
        {
            return MergeTroopRefs(troops.Select(x => new TroopReference(x.Reference, x.Stats.Size)));
        }

        /// <summary>
        /// Groups by faction, then within a faction by (unit index, upgrade type), summing sizes.
        /// Each entry is a new TroopReference built from the latest matching input, so the inputs
        /// are not changed. Example: (faction 0, unit 2, upgrade 0, size 5), (0, 2, 0, 3) and (1,
        /// 2, 0, 4) give (0, 2, 0, 8) and (1, 2, 0, 4).
        /// </summary>
        public static List<TroopReference> MergeTroopRefs(this IEnumerable<TroopReference> troops)
        {
            List<TroopReference> result = new List<TroopReference>();
            foreach (var factionGroup in troops.GroupBy(x => x.FactionIndex))
            {
                Dictionary<(int unitIndex, int upgradeType), TroopReference> dictionary = new Dictionary<(int unitIndex, int upgradeType), TroopReference>();
                foreach (var reference in factionGroup)
                {
                    TroopReference copy = new TroopReference(reference.FactionIndex, reference.UnitIndex, reference.Size, reference.UpgradeType);
                    if (dictionary.ContainsKey((reference.UnitIndex, (int) reference.UpgradeType)))
                    {
                        copy.Size += dictionary[(reference.UnitIndex, (int) reference.UpgradeType)].Size;
                        dictionary[(reference.UnitIndex, (int) reference.UpgradeType)] = copy;
                    }
                    else
                    {
                        dictionary.Add((reference.UnitIndex, (int) reference.UpgradeType), copy);
                    }
                }
                result.AddRange(dictionary.Values);
            }
            return result;
        }

        /// <summary>
        /// Changes troops in place. IndexOf decides matches using TroopReference's own equality; a
        /// matched reference adds its size to the first match, and any other reference is appended
        /// as given.
        /// </summary>
        public static void AddAndMerge(this List<TroopReference> troops, IEnumerable<TroopReference> troopsToMerge)
        {
            foreach (var troopReference in troopsToMerge)
            {
                var index = troops.IndexOf(troopReference);
                if (index >= 0)
                {
                    troops[index] = new TroopReference(troops[index], troops[index].Size + troopReference.Size);
                }
                else
                {
                    troops.Add(troopReference);
                }
            }
        }

        public static bool HasRoomLeft(this ITroopState troopState)
        {
            // Compares against the current modified maximum through GetValue, not the base value.
            return troopState.Stats.Size < troopState.Stats.MaxTroopSize.GetValue();
        }

        public static int AmountOfRoomLeft(this ITroopState troopState)
        {
            // Clamped at zero: size 30 with a max of 50 gives 20, while size 55 against 50 gives 0
            // rather than -5.
            return System.Math.Max(0, troopState.Stats.MaxTroopSize.GetValue() - troopState.Stats.Size);
        }
    }
}
