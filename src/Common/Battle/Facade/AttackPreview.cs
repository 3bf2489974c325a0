/*
 * A serializable snapshot of one attack preview between two battle states: the multipliers
 * applied, the resulting kill and damage ranges, and the damage type.
 */
using System;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Battle.Facade
{
    [Serializable]
    public class AttackPreview
    {
        public int AttackerStateId;
        public int DefenderStateId;
        public float RangedDamageMultiplier;
        public float ResistanceMultiplier;
        public float HighgroundMultiplier;
        public float DamageMultiplier;
        public MinMax KillRange;
        public MinMax DamageRange;
        public DamageType DamageType;

        /// <summary>
        /// Builds a named-field debug string of every field. DamageMultiplier is listed before
        /// ResistanceMultiplier and HighgroundMultiplier, which differs from the declaration order.
        /// </summary>
        public override string ToString()
        {
            return $"[{nameof(AttackPreview)}, {nameof(AttackerStateId)}:{AttackerStateId}, {nameof(DefenderStateId)}:{DefenderStateId}, {nameof(RangedDamageMultiplier)}:{RangedDamageMultiplier}, {nameof(DamageMultiplier)}:{DamageMultiplier}, {nameof(ResistanceMultiplier)}:{ResistanceMultiplier}, {nameof(HighgroundMultiplier)}:{HighgroundMultiplier}, {nameof(KillRange)}:{KillRange}, {nameof(DamageRange)}:{DamageRange}, {nameof(DamageType)}:{DamageType}";
        }
    }
}
