using System;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Utilities;
using Fennelia.Utilities;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    [Serializable]
    public struct ThreatLevelPayload : IEquatable<ThreatLevelPayload>
    {
        public ThreatLevel threatLevel;
        public float threatValue;

        /// <summary>
        /// Zero threat at the lowest level.
        /// </summary>
        public static ThreatLevelPayload none => new ThreatLevelPayload()
        {
            threatLevel = ThreatLevel.Insignificant,
            threatValue = 0
        };
        
        /// <summary>
        /// Full threat, value 1, at the Futile level.
        /// </summary>
        public static ThreatLevelPayload suicide => new ThreatLevelPayload()
        {
            threatLevel = ThreatLevel.Futile,
            threatValue = 1
        };

        public bool Equals(ThreatLevelPayload other)
        {
            // Threat values within 1e-6 of each other count as equal.
            return threatLevel == other.threatLevel && math.abs(threatValue - other.threatValue) < 1e-06;
        }

        public override bool Equals(object obj)
        {
            return obj is ThreatLevelPayload other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the exact float, so two payloads that Equals treats as equal can still hash
            // differently.
            return HashCode.Combine((int) threatLevel, threatValue);
        }

        /// <summary>
        /// Whether the attacker is expected to win the battle outright: its army is worth at least
        /// about as much as the defender's, which is the case up to the Risky level.
        /// </summary>
        public bool wouldResultInInstantBattleVictory => threatLevel <= ThreatLevel.Risky;
    }
}
