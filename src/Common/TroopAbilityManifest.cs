/*
 * Finds troop ability definitions held by the manifest by numeric Id, and removes the TroopAbility
 * text from names.
 */
using System;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common
{
    [CreateAssetMenu(fileName = "TroopAbilityManifest", menuName = "Commanders/Troop Abilities/Troop Ability Manifest")]
    public class TroopAbilityManifest : AbstractManifest<TroopAbilityDefinition>, ITroopAbilityManifest
    {
        public ITroopAbilityDefinition GetDefinition(ushort Id)
        {
            // A linear scan that returns the first match; an unknown Id throws rather than
            // returning null.
            for (var i = 0; i < _objects.Count; i++)
            {
                if (_objects[i].Id == Id)
                {
                    return _objects[i];
                }
            }
            
            throw new Exception($"Troop ability with Id {Id} not found");
        }
        
        protected override string StripNameForEnum(string name)
        {
            // Removes every occurrence, so "StunTroopAbility" becomes "Stun".
            return name.Replace("TroopAbility", string.Empty);
        }
    }
}
