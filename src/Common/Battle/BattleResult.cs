/*
 * Serializable record of a finished battle plus the value types it uses. BattleResult keeps
 * location, statistics, loot, replay flag, troop placements for both sides, map, attacker
 * post-battle actions, map entity data and claim actions in private fields, and exposes them
 * read-only, mostly through IBattleResult. DamageResult carries one hit's outcome as filled in by
 * BattleCalculator, with value equality over its numeric fields.
 */
using System;
using UnityEngine;
using Fennelia.Networking;
using SongsOfConquest.Common.Statistics;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Battle
{
    /// <summary>
    /// Read-only view of a battle result; it leaves out AttackerPostBattleActions, which only the
    /// concrete class exposes.
    /// </summary>
    public interface IBattleResult
    {
        Vector2Int Location { get; }
        IBattleStatistics Statistics { get; }
        int MapEntityId { get; }
        bool MapEntityWasReclaimed { get; }
        BattleLoot Loot { get; }
        bool CanBeReplayedManually { get; }
        BattleTroopPlacementDefinition[] AttackerTroopPlacements { get; }
        BattleTroopPlacementDefinition[] DefenderTroopPlacements { get; }
        MapFormat Map { get; }
        ClaimMapEntityAction[] ClaimActions { get; }
    }

    [Serializable]
    public class BattleResult : IBattleResult
    {
        /// <summary>
        /// Each private field carries SerializeField so that Unity's serializer stores it despite
        /// being private.
        /// </summary>
        [SerializeField]
        private Vector2Int _location;
        /// <summary>
        /// Stored as the concrete BattleStatistics type and handed out only through the
        /// IBattleStatistics interface.
        /// </summary>
        [SerializeField]
        private BattleStatistics _statistics;
        [SerializeField]
        private int _mapEntityId;
        [SerializeField]
        private bool _mapEntityWasReclaimed;
        [SerializeField]
        private BattleLoot _loot;
        [SerializeField]
        private bool _canBeReplayedManually;
        [SerializeField]
        private BattleTroopPlacementDefinition[] _attackerTroopPlacements;
        [SerializeField]
        private BattleTroopPlacementDefinition[] _defenderTroopPlacements;
        [SerializeField]
        private MapFormat _map;
        [SerializeField]
        private PostBattleAction[] _attackerPostBattleActions;

        /// <summary>
        /// Data saved under the old field name _postBattleActions still loads into this field.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("_postBattleActions")]
        [SerializeField]
        private ClaimMapEntityAction[] _claimActions;

        /// <summary>
        /// Without a map entity the id defaults to -1 and ClaimActions to null, so readers of
        /// ClaimActions must allow for null; the reclaimed flag defaults to false.
        /// </summary>
        public BattleResult(Vector2Int location, BattleStatistics statistics, BattleLoot loot, bool canBeReplayedManually, BattleTroopPlacementDefinition[] attackerTroopPlacements, BattleTroopPlacementDefinition[] defenderTroopPlacements, MapFormat map, PostBattleAction[] attackerPostBattleActions, int mapEntityId = -1, bool mapEntityWasReclaimed = false, ClaimMapEntityAction[] actions = null)
        {
            _location = location;
            _statistics = statistics;
            _loot = loot;
            _canBeReplayedManually = canBeReplayedManually;
            _attackerTroopPlacements = attackerTroopPlacements;
            _defenderTroopPlacements = defenderTroopPlacements;
            _map = map;
            _attackerPostBattleActions = attackerPostBattleActions;
            _mapEntityId = mapEntityId;
            _mapEntityWasReclaimed = mapEntityWasReclaimed;
            _claimActions = actions;
        }

        public Vector2Int Location => _location;
        public IBattleStatistics Statistics => _statistics;
        public int MapEntityId => _mapEntityId;
        public bool MapEntityWasReclaimed => _mapEntityWasReclaimed;
        public ClaimMapEntityAction[] ClaimActions => _claimActions;
        public BattleLoot Loot => _loot;
        public bool CanBeReplayedManually => _canBeReplayedManually;
        public BattleTroopPlacementDefinition[] AttackerTroopPlacements => _attackerTroopPlacements;
        public BattleTroopPlacementDefinition[] DefenderTroopPlacements => _defenderTroopPlacements;
        public MapFormat Map => _map;
        public PostBattleAction[] AttackerPostBattleActions => _attackerPostBattleActions;
    }

    public static class BattleResultExtensions
    {
        /// <summary>
        /// Always returns two ids, with the attacker first and then the defender.
        /// </summary>
        public static int[] GetCommanderIds(this IBattleResult result)
        {
            return new int[] { result.Statistics.Attacker.Commander.Id, result.Statistics.Defender.Commander.Id };
        }
    }

    [Serializable]
    public class BattleLoot
    {
        /// <summary>
        /// Starts as an empty array rather than null, so loot without artifacts can be iterated
        /// directly.
        /// </summary>
        public ArtifactTypes[] Artifacts = Array.Empty<ArtifactTypes>();
    }

    [Serializable]
    public class BattleTroopPlacementDefinition
    {
        public int TroopId;
        public int SpawnpointId;
    }

    [Serializable]
    public struct DamageResult
    {
        public int StateId;
        public DamageType Type;
        public AttackTrigger AttackTrigger;
        public int Damage;
        public int Kills;
        /// <summary>
        /// Holds the top unit's remaining health, and GenerateDamageResult sets it to 0 once
        /// SizeAfter reaches 0.
        /// </summary>
        public int HealthAfter;
        public int SizeAfter;
        public DamageHurtType HurtType;
        public float RangedDamageMultiplier;
        public float ResistanceMultiplier;
        public float HighgroundMultiplier;
        public float DamageMultiplier;

        /// <summary>
        /// Starts with no damage, no kills, the Normal hurt type and all multipliers at 1, the same
        /// neutral values GenerateDamageResult begins with.
        /// </summary>
        public DamageResult(int stateId, DamageType type, AttackTrigger attackTrigger)
        {
            StateId = stateId;
            Type = type;
            AttackTrigger = attackTrigger;
            Damage = 0;
            Kills = 0;
            HealthAfter = 0;
            SizeAfter = 0;
            HurtType = DamageHurtType.Normal;
            RangedDamageMultiplier = 1.0f;
            ResistanceMultiplier = 1.0f;
            HighgroundMultiplier = 1.0f;
            DamageMultiplier = 1.0f;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a boxed DamageResult, null included, compares unequal.
            return (obj is DamageResult) ? this == (DamageResult)obj : false;
        }

        /// <summary>
        /// Uses the same ten fields that == compares, so equal values always hash alike.
        /// </summary>
        public override int GetHashCode() { return StateId.GetHashCode() ^ Damage.GetHashCode() ^ HealthAfter.GetHashCode() ^ Kills.GetHashCode() ^ SizeAfter.GetHashCode() ^ HurtType.GetHashCode() ^ RangedDamageMultiplier.GetHashCode() ^ ResistanceMultiplier.GetHashCode() ^ HighgroundMultiplier.GetHashCode() ^ DamageMultiplier.GetHashCode(); }

        public static bool operator ==(DamageResult x, DamageResult y)
        {
            // Type and AttackTrigger are not compared, so a melee and a ranged result with
            // identical numbers are equal; the float multipliers must match exactly.
            return x.StateId == y.StateId &&
                x.Damage == y.Damage &&
                x.HealthAfter == y.HealthAfter &&
                x.Kills == y.Kills &&
                x.SizeAfter == y.SizeAfter &&
                x.HurtType == y.HurtType &&
                x.RangedDamageMultiplier == y.RangedDamageMultiplier &&
                x.ResistanceMultiplier == y.ResistanceMultiplier &&
                x.HighgroundMultiplier == y.HighgroundMultiplier &&
                x.DamageMultiplier == y.DamageMultiplier;
        }

        public static bool operator !=(DamageResult x, DamageResult y)
        {
            return !(x == y);
        }
    }

}
