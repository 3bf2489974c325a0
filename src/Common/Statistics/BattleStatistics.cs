/*
 * Serializable summary of one battle. It records how many seconds had passed when the battle
 * started, whether it was a siege, quick or replay battle, its mode and threat level, and a team
 * record for each side. Everything except the battle length is fixed at construction. The battle
 * length stays 0 until it is assigned later.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Statistics
{
    [Serializable]
    public class BattleStatistics : IBattleStatistics
    {
        [SerializeField]
        private int _secondsPassedAtStartOfBattle;

        /// <summary>
        /// Not set by the constructor, so it reads 0 until the setter is called.
        /// </summary>
        [SerializeField]
        private int _battleLengthInSeconds;

        [SerializeField]
        private bool _wasSiegeBattle;

        [SerializeField]
        private BattleMode _battleMode;

        [SerializeField]
        private BattleTeamStatistics _attacker;

        [SerializeField]
        private BattleTeamStatistics _defender;

        [SerializeField]
        private ThreatLevelPayload _threatLevel;

        [SerializeField]
        private bool _wasQuickBattle;

        [SerializeField]
        private bool _wasReplayBattle;

        public BattleStatistics(int secondsPassedAtStartOfBattle, bool wasSiegeBattle, BattleMode battleMode, BattleTeamStatistics attacker, BattleTeamStatistics defender, ThreatLevelPayload threatLevel, bool wasQuickBattle, bool wasReplayBattle)
        {
            _secondsPassedAtStartOfBattle = secondsPassedAtStartOfBattle;
            _wasSiegeBattle               = wasSiegeBattle;
            _battleMode                   = battleMode;
            _attacker                     = attacker;
            _defender                     = defender;
            _threatLevel                  = threatLevel;
            _wasQuickBattle               = wasQuickBattle;
            _wasReplayBattle              = wasReplayBattle;
        }

        public bool WasSiegeBattle => _wasSiegeBattle;

        public int SecondsPassedAtStartOfBattle => _secondsPassedAtStartOfBattle;

        public int BattleLengthInSeconds
        {
            get => _battleLengthInSeconds;
            set => _battleLengthInSeconds = value;
        }

        /// <summary>
        /// Returns the same team objects that were passed to the constructor, so later changes to
        /// those teams show up here.
        /// </summary>
        public IBattleTeamStatistics Attacker => _attacker;

        public IBattleTeamStatistics Defender => _defender;

        public BattleMode BattleMode => _battleMode;

        public ThreatLevelPayload ThreatLevel => _threatLevel;

        public bool WasQuickBattle => _wasQuickBattle;

        public bool WasReplayBattle => _wasReplayBattle;
    }
}
