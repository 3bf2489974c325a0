/*
 * A manifest of spell definitions that answers lookups by Id through a lazily filled cache and
 * lists all definitions as the interface type.
 */
using System.Linq;
using System.Collections.Generic;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Spells
{
    [CreateAssetMenu(fileName = "SpellManifest", menuName = "Commanders/Spells/Spell Manifest")]
    public class SpellManifest : AbstractManifest<SpellDefinition>, ISpellManifest
    {
        private readonly Dictionary<ushort, ISpellDefinition> _spellDefinitionCache = new Dictionary<ushort, ISpellDefinition>();
        public ISpellDefinition GetDefinition(ushort Id)
        {
            if (_spellDefinitionCache.TryGetValue(Id, out ISpellDefinition spellDefinition))
            {
                return spellDefinition;
            }

            // First throws InvalidOperationException when no object has this Id, and in that case
            // nothing is cached. A found definition is cached, so later calls with the same Id
            // skip the scan.
            spellDefinition = _objects.First(x => x.Id == Id);
            _spellDefinitionCache.Add(Id, spellDefinition);

            return spellDefinition;
        }

        public List<ISpellDefinition> GetAll()
        {
            return _objects.Cast<ISpellDefinition>().ToList();
        }

        protected override string StripNameForEnum(string name)
        {
            // Removes every occurrence of Spell, so for example FireballSpell becomes Fireball.
            return name.Replace("Spell", string.Empty);
        }
    }
}
