/*
 * Keeps the effects asked for through Apply and plays them out on Zenject's Tick using game time;
 * nothing is drawn. Each Apply resolves a blueprint, records an AppliedSpecialEffect stamped with
 * Time.time, and returns that effect's Async. Tick raises the damage event once DamageDelay has
 * passed, then completes the effect once both Duration and DamageDelay have passed. Looping
 * effects are also kept in a second list so RemoveLoopingEffect can find them and end them early.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// Keeps the special effects asked for and plays them out over the frames; nothing is drawn.
    /// </summary>
    public class SpecialEffectsManager : ISpecialEffectsManager, ITickable
    {
        private readonly ISpecialEffectsManifest _manifest;
        /// <summary>
        /// Every applied effect, held until Tick finishes it or Remove takes it out.
        /// </summary>
        private readonly List<AppliedSpecialEffect> _playing = new List<AppliedSpecialEffect>();
        /// <summary>
        /// The looping subset. Entries leave this list only through Remove, not when Tick completes
        /// them.
        /// </summary>
        private readonly List<AppliedSpecialEffect> _looping = new List<AppliedSpecialEffect>();

        /// <summary>
        /// Without a manifest, each id gets a default blueprint with Duration and DamageDelay of 0.
        /// Such an effect raises damage and completes on the first Tick.
        /// </summary>
        public SpecialEffectsManager([InjectOptional] ISpecialEffectsManifest manifest = null)
        {
            _manifest = manifest;
        }

        public event Action<int> OnSpecialEffectDamage;
        public event Action<ushort> OnSpecialEffectComplete;

        public Async Apply(ushort effectId, ISpecialEffectTarget target, bool flip = false)
        {
            // Wraps the single target in a one-item list; a null target becomes a list holding
            // null.
            return Apply(effectId, new List<ISpecialEffectTarget> { target }, flip);
        }

        public Async Apply(ushort effectId, IReadOnlyList<ISpecialEffectTarget> targets, bool flip = false)
        {
            var blueprint = _manifest != null ? _manifest.GetEffectBlueprint(effectId) : new SpecialEffectBlueprint(effectId);
            // A null target list is replaced by an empty one.
            var effect = new AppliedSpecialEffect(blueprint, targets ?? new List<ISpecialEffectTarget>(), flip, Time.time);
            _playing.Add(effect);
            if (blueprint.IsLooping)
            {
                // The effect also stays in _playing, and Tick does not check IsLooping.
                _looping.Add(effect);
            }
            return effect.Completion;
        }

        public Async Apply(ushort effectId, Vector3 worldPosition, bool flip = false)
        {
            return Apply(effectId, new WorldPositionSpecialEffectTarget(worldPosition), flip);
        }

        public void RemoveLoopingEffect(ushort effectId)
        {
            // Iterates over a copy because Remove edits _looping during the loop.
            foreach (var effect in _looping.ToArray())
            {
                if (effect.Id == effectId)
                {
                    Remove(effect);
                }
            }
        }

        public void RemoveLoopingEffect(ushort effectId, ISpecialEffectTarget target)
        {
            foreach (var effect in _looping.ToArray())
            {
                // Contains matches the target by reference.
                if (effect.Id == effectId && Contains(effect.Targets, target))
                {
                    Remove(effect);
                }
            }
        }

        public void Tick()
        {
            float now = Time.time;
            // Iterates over a snapshot because effects are removed from _playing during the loop.
            foreach (var effect in _playing.ToArray())
            {
                // Remove already takes effects out of _playing. This step catches effects whose
                // Removed flag was set through its public setter.
                if (effect.Removed)
                {
                    _playing.Remove(effect);
                    continue;
                }
                float elapsed = now - effect.StartTime;
                // DamageDone ensures the damage event is raised once per effect.
                if (!effect.DamageDone && elapsed >= effect.Blueprint.DamageDelay)
                {
                    effect.DamageDone = true;
                    OnSpecialEffectDamage?.Invoke(effect.Id);
                }
                // Example: with Duration 2 and DamageDelay 3, the effect finishes 3 s after it
                // started, in the same Tick as its damage, with damage raised first.
                if (elapsed >= Math.Max(effect.Blueprint.Duration, effect.Blueprint.DamageDelay))
                {
                    _playing.Remove(effect);
                    if (!effect.Completion.IsCompleted)
                    {
                        effect.Completion.Complete();
                    }
                    // Only Tick raises this event; effects ended by Remove complete their Async
                    // without it.
                    OnSpecialEffectComplete?.Invoke(effect.Id);
                }
            }
        }

        private void Remove(AppliedSpecialEffect effect)
        {
            // Marking the effect lets Tick skip it if it is still in a snapshot being iterated.
            effect.Removed = true;
            _looping.Remove(effect);
            _playing.Remove(effect);
            if (!effect.Completion.IsCompleted)
            {
                effect.Completion.Complete();
            }
        }

        /// <summary>
        /// Uses reference equality, not Equals.
        /// </summary>
        private static bool Contains(IReadOnlyList<ISpecialEffectTarget> targets, ISpecialEffectTarget target)
        {
            foreach (var t in targets)
            {
                if (ReferenceEquals(t, target))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
