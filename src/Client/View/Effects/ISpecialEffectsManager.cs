using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// Plays special effects on targets or places. Each Apply completes its Async when the effect
    /// has played; looping effects stay until removed.
    /// </summary>
    public interface ISpecialEffectsManager
    {
        /// <summary>Raised when an effect's damage lands, with the effect id.</summary>
        event Action<int> OnSpecialEffectDamage;

        /// <summary>Raised when an effect has played, with the effect id.</summary>
        event Action<ushort> OnSpecialEffectComplete;

        Async Apply(ushort effectId, ISpecialEffectTarget target, bool flip = false);
        Async Apply(ushort effectId, IReadOnlyList<ISpecialEffectTarget> targets, bool flip = false);
        Async Apply(ushort effectId, Vector3 worldPosition, bool flip = false);

        /// <summary>Removes the looping effect of the id from every target.</summary>
        void RemoveLoopingEffect(ushort effectId);

        /// <summary>Removes the looping effect of the id from the target.</summary>
        void RemoveLoopingEffect(ushort effectId, ISpecialEffectTarget target);
    }
}
