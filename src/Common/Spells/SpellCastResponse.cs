using System;
using System.Collections.Generic;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Spells
{
    /// <summary>
    /// Contains all information on a successfull spell Cast.
    /// Information on a failed one contains the identifer and the target.
    /// </summary>
    [Serializable]
    public struct SpellCastResponse
    {
        /// <summary>
        /// TargetsAffected may be null, in particular when Success is false.
        /// </summary>
        public SpellTypes Identifier;
        public int Tier;
        public bool Success;
        public List<Vector2Int> TargetPoints;
        /// <summary>
        /// If Success is true, the TargetsAffected will be in order of cast.
        /// </summary>
        public List<SpellTargetDefinition>? TargetsAffected;

        /// <summary>
        /// Whether the cast is flipped.
        /// </summary>
        public bool IsFlipped;
    }
}
