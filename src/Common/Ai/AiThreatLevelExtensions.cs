/*
 * Maps a threat level and an AI difficulty to a min/max fraction of deaths, and derives yes/no
 * checks from it. AI checks compare the range's max with fixed thresholds. Human checks use fixed
 * groupings of threat levels instead. IsSafeHostileThreat chooses between the two paths by whether
 * the team is an AI player.
 */
using System;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities;
using SongsOfConquest.Common.Utilities;

namespace SongsOfConquest.Common.Ai
{
    public static class AiThreatLevelExtensions
    {
        /// <summary>
        /// Each difficulty lists only some threat levels, and any level it does not list falls to
        /// (1, 1). Simple and Fair list up to Fair, Risky and Worthy up to Risky, Challenging up to
        /// Worthy, Overwhelming up to Challenging and Deadly up to Overwhelming. Futile is never
        /// listed. Harder difficulties give lower fractions for the same threat.
        /// </summary>
        public static MinMaxFloat GetThreatLevelDeathPercent(this ThreatLevel threatLevel, AiDifficulty difficulty)
        {
            switch (difficulty)
            {
                case AiDifficulty.Simple:
                    switch (threatLevel)
                    {
                        case ThreatLevel.Insignificant:
                            return new MinMaxFloat(0.1f, 0.15f);
                        case ThreatLevel.Simple:
                            return new MinMaxFloat(0.2f, 0.3f);
                        case ThreatLevel.Fair:
                            return new MinMaxFloat(0.3f, 0.6f);
                        // The (1, 1) fallback fails every check below. For example, Simple
                        // difficulty against a Risky threat gives max 1, which is neither under 1
                        // nor within 0.2 or 0.3.
                        default:
                            return new MinMaxFloat(1f, 1f);
                    }
                case AiDifficulty.Fair:
                    switch (threatLevel)
                    {
                        case ThreatLevel.Insignificant:
                            return new MinMaxFloat(0.05f, 0.1f);
                        case ThreatLevel.Simple:
                            return new MinMaxFloat(0.1f, 0.2f);
                        case ThreatLevel.Fair:
                            return new MinMaxFloat(0.2f, 0.5f);
                        default:
                            return new MinMaxFloat(1f, 1f);
                    }
                case AiDifficulty.Risky:
                    switch (threatLevel)
                    {
                        case ThreatLevel.Insignificant:
                            return new MinMaxFloat(0f, 0.05f);
                        case ThreatLevel.Simple:
                            return new MinMaxFloat(0.05f, 0.15f);
                        case ThreatLevel.Fair:
                            return new MinMaxFloat(0.15f, 0.3f);
                        case ThreatLevel.Risky:
                            return new MinMaxFloat(0.4f, 0.6f);
                        default:
                            return new MinMaxFloat(1f, 1f);
                    }
                case AiDifficulty.Worthy:
                    switch (threatLevel)
                    {
                        case ThreatLevel.Insignificant:
                            // From Worthy difficulty upward, an Insignificant threat yields zero
                            // deaths at both ends of the range.
                            return new MinMaxFloat(0f, 0f);
                        case ThreatLevel.Simple:
                            return new MinMaxFloat(0.05f, 0.1f);
                        case ThreatLevel.Fair:
                            return new MinMaxFloat(0.1f, 0.3f);
                        case ThreatLevel.Risky:
                            return new MinMaxFloat(0.2f, 0.4f);
                        default:
                            return new MinMaxFloat(1f, 1f);
                    }
                case AiDifficulty.Challenging:
                    switch (threatLevel)
                    {
                        case ThreatLevel.Insignificant:
                            return new MinMaxFloat(0f, 0f);
                        case ThreatLevel.Simple:
                            return new MinMaxFloat(0f, 0.1f);
                        case ThreatLevel.Fair:
                            return new MinMaxFloat(0f, 0.2f);
                        case ThreatLevel.Risky:
                            return new MinMaxFloat(0.1f, 0.3f);
                        case ThreatLevel.Worthy:
                            return new MinMaxFloat(0.2f, 0.4f);
                        default:
                            return new MinMaxFloat(1f, 1f);
                    }
                case AiDifficulty.Overwhelming:
                    switch (threatLevel)
                    {
                        case ThreatLevel.Insignificant:
                            return new MinMaxFloat(0f, 0f);
                        case ThreatLevel.Simple:
                            return new MinMaxFloat(0f, 0f);
                        case ThreatLevel.Fair:
                            // Here min and max are equal, so the result is a fixed 0.05 rather
                            // than a spread.
                            return new MinMaxFloat(0.05f, 0.05f);
                        case ThreatLevel.Risky:
                            return new MinMaxFloat(0.05f, 0.1f);
                        case ThreatLevel.Worthy:
                            return new MinMaxFloat(0.1f, 0.15f);
                        case ThreatLevel.Challenging:
                            return new MinMaxFloat(0.1f, 0.3f);
                        default:
                            return new MinMaxFloat(1f, 1f);
                    }
                case AiDifficulty.Deadly:
                    switch (threatLevel)
                    {
                        case ThreatLevel.Insignificant:
                            return new MinMaxFloat(0f, 0f);
                        case ThreatLevel.Simple:
                            return new MinMaxFloat(0f, 0f);
                        case ThreatLevel.Fair:
                            return new MinMaxFloat(0f, 0f);
                        case ThreatLevel.Risky:
                            return new MinMaxFloat(0.05f, 0.05f);
                        case ThreatLevel.Worthy:
                            return new MinMaxFloat(0.05f, 0.1f);
                        case ThreatLevel.Challenging:
                            return new MinMaxFloat(0.05f, 0.15f);
                        case ThreatLevel.Overwhelming:
                            return new MinMaxFloat(0.05f, 0.2f);
                        default:
                            return new MinMaxFloat(1f, 1f);
                    }
                default:
                    // An unknown difficulty throws, unlike an unknown threat level, which only
                    // falls to (1, 1).
                    throw new ArgumentOutOfRangeException(nameof(difficulty), difficulty, null);
            }
        }

        /// <summary>
        /// The comparison is inclusive. Challenging difficulty with a Fair threat has max 0.2 and
        /// returns true, while Fair difficulty with a Fair threat has max 0.5 and returns false.
        /// </summary>
        public static bool AutobattleResultInVeryLittleLosses(this ThreatLevelPayload payload, AiDifficulty difficulty) => payload.threatLevel.GetThreatLevelDeathPercent(difficulty).max <= 0.2f;

        /// <summary>
        /// Like the check above, but with a 0.3 cutoff. Simple difficulty with a Simple threat (max
        /// 0.3) returns true, and a Fair threat at that difficulty (max 0.6) returns false.
        /// </summary>
        public static bool AutobattleResultInLittleLosses(this ThreatLevelPayload payload, AiDifficulty difficulty) => payload.threatLevel.GetThreatLevelDeathPercent(difficulty).max <= 0.3f;

        /// <summary>
        /// AI teams are judged with their own difficulty table. Every other team uses the fixed
        /// human grouping, which ignores difficulty.
        /// </summary>
        public static bool IsSafeHostileThreat(this ThreatLevelPayload threat, ITeamState team)
        {
            if (team.IsAiPlayer())
                return threat.IsSafeAutobattleOpponent(team.AiDifficulty);
            else
                return threat.IsSafeHostileForHuman();
        }

        /// <summary>
        /// Every listed entry in the table has a max of at most 0.6, so this returns true exactly
        /// when the difficulty lists the threat level. For example, Worthy difficulty with a Risky
        /// threat (max 0.4) gives true, and with a Worthy threat (fallback 1) gives false.
        /// </summary>
        public static bool IsSafeAutobattleOpponent(this ThreatLevelPayload payload, AiDifficulty difficulty) => payload.threatLevel.GetThreatLevelDeathPercent(difficulty).max < 1;

        /// <summary>
        /// The cutoff is at Risky, with Worthy and above returning false. The grouping matches
        /// IsSafePlayerOpponent, and a threat level outside the enum throws.
        /// </summary>
        public static bool IsSafeHostileForHuman(this ThreatLevelPayload payload)
        {
            return payload.threatLevel switch
            {
                // all safe payloads
                ThreatLevel.Insignificant or ThreatLevel.Simple or ThreatLevel.Fair or ThreatLevel.Risky => true,

                // any payload too risky to claim falls in this group (i.e. too deadly, futile, overwhelming, etc)
                ThreatLevel.Worthy or ThreatLevel.Challenging or ThreatLevel.Overwhelming or ThreatLevel.Deadly or ThreatLevel.Futile => false,

                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Narrower than IsSafePlayerOpponent: only the two lowest threat levels return true.
        /// </summary>
        public static bool IsVerySafePlayerOpponent(this ThreatLevelPayload payload)
        {
            return payload.threatLevel switch
            {
                // too safe to be a good fight
                ThreatLevel.Insignificant or ThreatLevel.Simple => true,

                ThreatLevel.Fair or ThreatLevel.Risky or ThreatLevel.Worthy or ThreatLevel.Challenging or
                    ThreatLevel.Overwhelming or ThreatLevel.Deadly or ThreatLevel.Futile =>
                    false,

                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Returns true for the same four levels as IsSafeHostileForHuman. Changing one without the
        /// other makes the two checks disagree.
        /// </summary>
        public static bool IsSafePlayerOpponent(this ThreatLevelPayload payload)
        {
            return payload.threatLevel switch
            {
                ThreatLevel.Insignificant or ThreatLevel.Simple or ThreatLevel.Fair or ThreatLevel.Risky => true,

                ThreatLevel.Worthy or ThreatLevel.Challenging or ThreatLevel.Overwhelming or ThreatLevel.Deadly
                    or ThreatLevel.Futile => false,

                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// One step wider than IsSafePlayerOpponent, since Worthy also returns true. Challenging
        /// and above return false.
        /// </summary>
        public static bool IsSafePlayerOpponentToAssault(this ThreatLevelPayload payload)
        {
            return payload.threatLevel switch
            {
                ThreatLevel.Insignificant or ThreatLevel.Simple or ThreatLevel.Fair or ThreatLevel.Risky or ThreatLevel.Worthy => true,

                ThreatLevel.Challenging or ThreatLevel.Overwhelming or ThreatLevel.Deadly or ThreatLevel.Futile => false,

                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
