/*
 * Supplies the battle's spell definitions, fetching them from the spells lookup on the first
 * GetAll call and caching them.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using System.Collections.Generic;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleSpellFacade : ICommonBattleSpellFacade
    {
        private ISpellsLookup _spellsLookup;
        private List<ISpellDefinition> _allSpells;

        public ServerBattleSpellFacade(ISpellsLookup spellsLookup)
        {
            _spellsLookup = spellsLookup;
        }

        public List<ISpellDefinition> GetAll()
        {
            // Later calls return this same list instance, so changes a caller makes to it persist
            // and later changes in the lookup are not seen.
            if (_allSpells == null)
            {
                _allSpells = _spellsLookup.GetAllSpellDefinitions();
            }
            return _allSpells;
        }
    }
}
