/*
 * An editor-set list of blueprints searched by id in list order, where the first match wins. An id
 * that is not found gets a new default blueprint, which is added to the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>The list of special effects, set in the editor.</summary>
    [CreateAssetMenu(menuName = "Effects/SpecialEffectsManifest")]
    public class SpecialEffectsManifest : ScriptableObject, ISpecialEffectsManifest
    {
        [SerializeField] private List<SpecialEffectBlueprint> _effects = new List<SpecialEffectBlueprint>();

        public SpecialEffectBlueprint GetEffectBlueprint(ushort id)
        {
            foreach (var effect in _effects)
            {
                if (effect != null && effect.Id == id)
                {
                    return effect;
                }
            }
            // Adding the new blueprint means later lookups of this id return the same object.
            var blueprint = new SpecialEffectBlueprint(id);
            _effects.Add(blueprint);
            return blueprint;
        }
    }
}
