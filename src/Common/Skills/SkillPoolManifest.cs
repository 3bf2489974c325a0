/*
 * Looks up skill pools by Id in the manifest's object list, throwing when none matches. It also
 * gathers every pool definition that lists a given skill in any of its pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Skills
{
    [CreateAssetMenu(fileName = "SkillPoolManifest", menuName = "Commanders/Skills/Skill Pool Manifest")]
    public class SkillPoolManifest : AbstractManifest<SkillPoolDefinition>, ISkillPoolManifest
    {
        public ISkillPoolDefinition GetDefinition(ushort Id)
        {
            for (int i = 0; i < _objects.Count; i++)
            {
                if (_objects[i].Id == Id)
                    return _objects[i];
            }
            throw new Exception($"Skill pool with Id {Id} not found");
        }

        public IEnumerable<ISkillPoolDefinition> GetPoolsContaining(SkillTypes skillType)
        {
            return _objects.Where(poolDef => poolDef.Contains(skillType)).Cast<ISkillPoolDefinition>().ToList();
        }

        protected override string StripNameForEnum(string enumName)
        {
            // Removes every occurrence of "SkillPool", so a name such as "MageSkillPool" becomes
            // "Mage".
            return enumName.Replace("SkillPool", string.Empty);
        }
    }
}
