/*
 * State of one troop in battle, on top of the common troop state and bacteria ownership. It holds
 * position, parent and commander ids, restrictions, health, remaining and made counters for
 * attacks, retaliations, attacks of opportunity and moves, essence and ability flags, burrow
 * target and blessing flags.
 */
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    [Serializable]
    public enum BattleTroopRestriction
    {
        Reloading,
        CantRetaliate,
        Invulnerable,
        CantBeRetaliatedOn,
        MagicImmunity,
        IgnoresZoneOfControl,
        /// <summary>
        /// Given by the unicity song; a troop holds one per song.
        /// </summary>
        IsUnique
    }

    public interface IBattleTroopState : ICommonTroopState, IBacteriaOwner
    {
        /// <summary>
        /// A settable delegate property that passes two cells; assigning with = replaces any
        /// handlers already set.
        /// </summary>
        public Action<Vector2Int, Vector2Int> OnPositionChanged { get; set; }

        int ParentTroopId { get; set; }

        int CommanderId { get; set; }
        Vector2Int Position { get; set; }

        /// <summary>
        /// This is an IList, so nothing in the type stops the same restriction from appearing
        /// twice.
        /// </summary>
        IList<BattleTroopRestriction> Restrictions { get; set; }

        int CurrentHealth { get; }

        /// <summary>
        /// The ...Left counters are get-only here, while the matching ...Made counters below are
        /// settable.
        /// </summary>
        public int AttacksLeft { get; }
        public int RetaliationsLeft { get; }
        public int AttacksOfOpportunityLeft { get; }

        public bool CanPerformAttacksOfOpportunity { get; }

        public int MovesLeft { get; }

        public int AttacksMade { get; set; }
        public int RetaliationsMade { get; set; }
        public int AttacksOfOpportunityMade { get; set; }
        public int MovesTaken { get; set; }
        public int HealthLost { get; set; }
        public bool HasGivenEssence { get; set; }
        public bool HasActivatedAbility { get; set; }

        public bool IgnoresZoneOfControl { get; }

        /// <summary>
        /// The burrow target is nullable, and IsBurrowing is get-only.
        /// </summary>
        Vector2Int? BurrowTarget { get; set; }
        bool IsBurrowing { get; }

        public bool IsBlessed { get; }
        public bool IsCursed { get; }
    }
}
