/*
 * Works out where battle stacks are placed and which of the nine formation slots, indexes 0 to
 * MAX_SUPPORTED_POSITION, are still free. GetDesiredPlacementForStack maps a slot number to a
 * board cell. The other helpers read FormationIndex from the troops and skip negative values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Server.Map
{
    public static class BattleMapUtility
    {
        public const int MAX_SUPPORTED_POSITION = 8;

        /// <summary>
        /// Attackers always use column 0 and defenders use the last column. Slots fill the even
        /// rows from the top down, then the odd rows. On a 12x9 map the height is 8, so slot 3
        /// gives y 2, slot 5 gives 8 + (9 - 10) = 7, and slot 8 gives 1. Defenders in the odd rows
        /// move one column inward, so slot 5 sits at x 10.
        /// </summary>
        public static Vector2Int GetDesiredPlacementForStack(Vector2Int mapSize, bool isAttacker, int positionInArmy)
        {
            if (positionInArmy < 0 || positionInArmy > MAX_SUPPORTED_POSITION)
                throw new InvalidOperationException("Invalid army position in GetDesiredPlacementForStack: " + positionInArmy);

            int height = mapSize.y - 1; // The last usable Y
            int doubleVerticalPosition = positionInArmy * 2;
            int x;
            if (isAttacker)
            {
                x = 0;
            }
            else
            {
                int offset = doubleVerticalPosition <= height ? 0 : 1;
                x = mapSize.x - (offset + 1);
            }

            int y = doubleVerticalPosition <= height ? height - doubleVerticalPosition : height + (mapSize.y - doubleVerticalPosition);

            return new Vector2Int(x, y);
        }

        public static bool[] GetFormationStatus(IEnumerable<ITroopState> troops)
        {
            // Sized for slots 0 to 8, one flag per slot, set to true when a troop occupies it.
            bool[] statusArray = new bool[9];

            foreach (var troop in troops)
            {
                if (troop.FormationIndex >= 0)
                {
                    statusArray[troop.FormationIndex] = true;
                }
            }

            return statusArray;
        }

        public static int[] GetAvailableFormations(bool[] formationStatus)
        {
            List<int> availableList = new List<int>();

            for (int i = 0; i < formationStatus.Length; i++)
            {
                if (formationStatus[i] == false)
                {
                    availableList.Add(i);
                }
            }

            return availableList.ToArray();
        }

        /// <summary>
        /// Returns the lowest slot that no troop uses, or -1 when all nine slots are taken.
        /// </summary>
        public static int GetAvailableFormationIndex(IEnumerable<ITroopState> currentTroops)
        {
            var formationIndex = -1;
            for (int i = 0; i <= MAX_SUPPORTED_POSITION; i++)
            {
                var available = currentTroops.FirstOrDefault(x => x.FormationIndex == i);
                if (available != null)
                    continue;

                formationIndex = i;
                break;
            }

            return formationIndex;
        }

        public static bool AvailableFormationIndexExist(ITroopState[] currentTroops)
        {
            return GetAvailableFormationIndex(currentTroops) != -1;
        }
    }
}
