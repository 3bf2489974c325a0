using System.Collections.Generic;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;

#nullable enable

namespace SongsOfConquest.Common.Spells
{
    /// <summary>
    /// Go-to place for spell information. Others will ask for any spell info from here.
    /// <br/>
    /// This is the TroopLookup equivalent for Spells
    /// </summary>
    public interface ISpellsLookup
    {
        /// <summary>
        /// The commander may be null; details are then computed without that commander.
        /// </summary>
        SpellDetails GetDetails(SpellTypes spellType, ICommanderState? battleCommanderState);
        List<ISpellDefinition> GetAllSpellDefinitions();
        ISpellDefinition GetSpellDefinition(SpellTypes spellType);
    }
}
