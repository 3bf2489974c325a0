/*
 * Spell definitions by ushort id, or all of them as a list.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Spells
{
    public interface ISpellManifest
    {
        ISpellDefinition GetDefinition(ushort Id);
        List<ISpellDefinition> GetAll();
    }
}
