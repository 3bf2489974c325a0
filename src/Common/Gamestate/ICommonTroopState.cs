/*
 * Troop state contracts, a deserialization callback interface and a list of stat kinds. The common
 * troop state holds team, reference and stats, and ITroopState adds a formation slot and a parent
 * link.
 */
using System;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ICommonTroopState : IBacteriaOwner
    {
        int TeamId { get; set; }
        
        TroopReference Reference { get; set; }

        ITroopStats Stats { get; set; }
    }
    
    public interface ITroopState : ICommonTroopState
    {
        int FormationIndex { get; set; }
        
        int ParentId { get; }
        TroopParentType ParentType { get; }
        /// <summary>
        /// ParentId and ParentType are read-only and set together through SetParent, so they always
        /// change as a pair.
        /// </summary>
        void SetParent(int parentId, TroopParentType parentType);
    }

    /// <summary>
    /// Interface for objects that need a callback when deserialized
    /// </summary>
    public interface IDeserializable
    {
        Action OnDeserialized { get; set; }
    }

    [Serializable]
    public enum StatisticType
    {
        /// <summary>
        /// There are no explicit values, so members number from 0 in order (Damage is 2), and
        /// inserting one shifts every member after it.
        /// </summary>
        Attacks,
        AttacksLeft,
        Damage,
        Defense,
        Initiative,
        MeleeOffense,
        Movement,
        MovesLeft,
        RangedOffense,
        Retaliations,
        RetaliationsLeft,
        RangedAttackResistance,
        MeleeAttackResistance
    }
}
