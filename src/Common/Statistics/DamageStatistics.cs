/*
 * Adds up damage events: each Add adds the result's damage and kills and counts one event. The
 * setters are internal, so code outside this assembly can change the values only through Add.
 */
using System;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Statistics
{
    [Serializable]
    public class DamageStatistics : IDamageStatistics
    {
        [SerializeField]
        private int _amount;

        [SerializeField]
        private int _count;

        [SerializeField]
        private int _kills;

        public int Amount
        {
            get => _amount;
            internal set => _amount = value;
        }

        public int Count
        {
            get => _count;
            internal set => _count = value;
        }

        public int Kills
        {
            get => _kills;
            internal set => _kills = value;
        }

        /// <summary>
        /// Example: Add with damage 10 and kills 1, then with damage 5 and kills 0, gives Amount
        /// 15, Kills 1 and Count 2.
        /// </summary>
        public void Add(DamageResult damageResult)
        {
            _amount += damageResult.Damage;
            _kills  += damageResult.Kills;
            _count++;
        }
    }
}
