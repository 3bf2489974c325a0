/*
 * Declares a lookup that returns every battle spell definition as a list.
 */
using SongsOfConquest.Common.Spells;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Battle.Facade
{
    public interface ICommonBattleSpellFacade
    {
        List<ISpellDefinition> GetAll();
    }
}
