/*
 * Serializable record of one commander's part in a battle: an id, a reference to the commander and
 * the experience gained. All three can be set through the properties.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Statistics
{
    [Serializable]
    public class BattleCommanderStatistics : IBattleCommanderStatistics
    {
        [SerializeField]
        private int _id;

        [SerializeField]
        private int _parentCommanderID;

        [SerializeField]
        private CommanderReference _reference;

        [SerializeField]
        private int _xpGained;

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public CommanderReference Reference
        {
            get => _reference;
            set => _reference = value;
        }

        public int XpGained
        {
            get => _xpGained;
            set => _xpGained = value;
        }
    }
}
