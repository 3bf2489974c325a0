/*
 * One starting bacteria for a spawned commander: its type and duration.
 */
using System;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class SpawnPointBacteriaDef
    {
        public BacteriaTypes BacteriaType;
        
        /// <summary>
        /// Defaults to a BattleStackRound duration with value 0.
        /// </summary>
        public BacteriaDuration Duration = new BacteriaDuration(BacteriaDurationType.BattleStackRound, 0);
    }
}
