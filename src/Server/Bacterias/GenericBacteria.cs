/*
 * Base for data-driven bacterias that turn a list of BacteriaModifierData into modifiers and push
 * them through the bacteria's Node. Modifiers are built at initialization and rebuilt whenever the
 * bacteria reference's scaling level changes. Non-inheritance modifiers go out through
 * ApplyGlobalModifiers and inheritance modifiers through ApplyInheritanceModifiers. Both record
 * what they propagated in _appliedModifiers, which RemoveAllModifiers walks to undo it. The
 * bacteria also expires its non-permanent reference when the troop that owns it is killed in
 * battle.
 */
using SongsOfConquest.Common.Battle;
using System.Collections.Generic;
using UnityEngine;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Server.Bacterias
{
    public abstract class GenericBacteria : AbstractBacteria
    {
        /// <summary>
        /// Rebuilt on every scaling change; these are the candidates for propagation.
        /// </summary>
        private List<BacteriaModifier> _createdModifiers = new List<BacteriaModifier>();
        private List<BacteriaModifierData> _modifierData;
        private GenericBacteriaCustomEffectData _customEffectData;

        /// <summary>
        /// Holds the exact instances that were propagated, so removal still matches them after
        /// _createdModifiers is rebuilt.
        /// </summary>
        private List<BacteriaModifier> _appliedModifiers = new List<BacteriaModifier>();

        private int _customEffectValue;
        private bool _containsGlobals;
        private bool _isBasedOnDynamicData;

        /// <summary>
        /// -1 acts as "not built yet"; SetupModifiers stores the actual level.
        /// </summary>
        private int _previousScalingLevel = -1;

        public GenericBacteria(List<BacteriaModifierData> modifierData, GenericBacteriaCustomEffectData customEffectData)
        {
            _modifierData = modifierData;
            _customEffectData = customEffectData;
        }

        /// <summary>
        /// Called once per modifier each time modifiers are rebuilt, so three data entries draw
        /// three ids per rebuild.
        /// </summary>
        protected abstract int GetUniqueId();

        public override bool ContainsGlobals => _containsGlobals;
        public override bool IsBasedOnDynamicData => _isBasedOnDynamicData;

        protected GenericBacteriaCustomEffectData CustomEffectData => _customEffectData;


        protected override void HandleInitialize()
        {
            _previousScalingLevel = -1;
            SetupModifiers();
        }

        private void SetupModifiers()
        {
            _createdModifiers.Clear();

            // Recording the level before building keeps the apply methods from rebuilding again
            // until the level moves, for example from 1 to 2.
            _previousScalingLevel = GetScalingLevel();

            _containsGlobals = false;
            _isBasedOnDynamicData = false;

            for (int i = 0; i < _modifierData.Count; i++)
            {
                BacteriaModifierData data = _modifierData[i];

                // Any single non-inheritance entry makes the whole bacteria report
                // ContainsGlobals; an empty data list leaves it false.
                if (data.Propagation != BacteriaPropagation.Inheritance)
                {
                    _containsGlobals = true;
                }

                _createdModifiers.Add(new BacteriaModifier(GetUniqueId(), data, _bacteriaReference.Id, RegisteredOwner));
            }
        }

        protected override void HandleDispose()
        {
            // Clearing the flag stops ApplyGlobalModifiers from propagating after disposal.
            _containsGlobals = false;
        }

        public override void ApplyGlobalModifiers()
        {
            if (_containsGlobals && IsEnabled)
            {
                // The scaling level is rechecked lazily on apply, so a level change takes effect
                // at the next apply call.
                if (_previousScalingLevel != GetScalingLevel())
                {
                    SetupModifiers();
                }

                for (int i = 0; i < _createdModifiers.Count; i++)
                {
                    BacteriaModifier modifier = _createdModifiers[i];
                    if (modifier.Propagation != BacteriaPropagation.Inheritance)
                    {
                        Node.PropagateApplyModifier(modifier);
                        // Each apply call appends, so applying twice without RemoveAllModifiers in
                        // between records the modifier twice and removal then propagates it twice.
                        _appliedModifiers.Add(modifier);
                    }
                }
            }
        }

        public override void ApplyInheritanceModifiers()
        {
            // Unlike the global path, this path does not depend on _containsGlobals, so
            // inheritance modifiers apply whenever the bacteria is enabled.
            if (IsEnabled)
            {
                if (_previousScalingLevel != GetScalingLevel())
                {
                    SetupModifiers();
                }

                for (int i = 0; i < _createdModifiers.Count; i++)
                {
                    BacteriaModifier modifier = _createdModifiers[i];
                    if (modifier.Propagation == BacteriaPropagation.Inheritance)
                    {
                        Node.PropagateApplyModifier(modifier);
                        _appliedModifiers.Add(modifier);
                    }
                }
            }
        }

        public override void RemoveAllModifiers()
        {
            // IsDirty lets a bacteria that has just been disabled still withdraw what it applied
            // earlier; a bacteria that is disabled and not dirty keeps its list untouched.
            if (IsEnabled || IsDirty)
            {
                for (int i = 0; i < _appliedModifiers.Count; i++)
                    Node.PropagateRemoveModifier(_appliedModifiers[i]);

                _appliedModifiers.Clear();
                IsDirty = false;
            }
        }

        #region Event Handling

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args)
        {
            // We check if the battle troop is being killed.
            // If the bacteria is not permanent then we expire it when the troop died.
            if (type == BacteriaBattleEventType.BattleTroopWasKilled)
            {
                OnBattleTroopKilled(args as IBattleTroopState);
            }
        }

        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args)
        {
            
        }

        private void OnBattleTroopKilled(IBattleTroopState troop)
        {
            if (troop != null)
            {
                if (RegisteredOwner == troop)
                {
                    // Permanent bacterias survive their troop's death; every other duration is
                    // expired immediately.
                    if (_bacteriaReference.Duration.Type != BacteriaDurationType.Permanent)
                    {
                        _bacteriaReference.Duration.Expire();
                    }
                }
            }
        }

        private int GetScalingLevel()
        {
            // Rebuilding depends only on this value; other changes to the reference do not trigger
            // a rebuild.
            return BacteriaReference.ScalingLevel;
        }

        #endregion
    }
}
