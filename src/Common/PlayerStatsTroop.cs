/*
 * Holds one troop's training count and normalized spending, and merges several such records into
 * one record per troop.
 */
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common
{
    [System.Serializable]
    public class PlayerStatsTroop : IPlayerStatsTroop
    {
        public TroopReference troop;
        public int timesTrained;
        public int goldSpent;

        public TroopReference Troop => troop;
        public int TimesTrained => timesTrained;
        public int GoldSpent => goldSpent;

        public PlayerStatsTroop(TroopReference troop)
        {
            this.troop = troop;
        }

        /// <summary>
        /// Groups by TroopReference equality and sums both counters per group, so two records for
        /// one troop with 3 and 5 trained become one record with 8. The input is enumerated again
        /// for each distinct troop.
        /// </summary>
        public static IEnumerable<IPlayerStatsTroop> Combine(IEnumerable<IPlayerStatsTroop> many)
        {
            List<IPlayerStatsTroop> result = new List<IPlayerStatsTroop>();

            foreach (TroopReference troop in many.Select(s => s.Troop).Distinct())
            {
                IPlayerStatsTroop[] statsOfTroop = many.Where(s => s.Troop == troop).ToArray();

                result.Add(new PlayerStatsTroop(troop)
                {
                    timesTrained = statsOfTroop.Sum(s => s.TimesTrained),
                    goldSpent = statsOfTroop.Sum(s => s.GoldSpent)
                });
            }

            return result;
        }
    }
}
