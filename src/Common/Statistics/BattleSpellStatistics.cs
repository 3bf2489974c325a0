/*
 * Serializable record of one spell cast in a battle, holding its type and tier; both are fixed at
 * construction.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Statistics
{
    [Serializable]
    public class BattleSpellStatistics : IBattleSpellStatistics
    {
        [SerializeField]
        private SpellTypes _type;

        [SerializeField]
        private int _tier;

        public BattleSpellStatistics(SpellTypes type, int tier)
        {
            _type = type;
            _tier = tier;
        }

        public SpellTypes Type => _type;

        public int Tier => _tier;
    }
}
