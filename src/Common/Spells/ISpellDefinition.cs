/*
 * Spell definition: ushort id, icon, name and description keys, available tiers, essence cost
 * entries alongside one ConvertedCost value, and the highest tier a commander can use.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Spells
{
    public interface ISpellDefinition
    {
        ushort Id { get; }
        Sprite Icon { get; }
        string NameKey { get; }
        string DescriptionKey { get; }
        SpellTier GetHighestAvailableTier(ICommanderState commander);
        int LowestAvailableTier { get; }

        List<SpellTier> Tiers { get; }

        List<SpellCostEntry> Cost { get; }
        int ConvertedCost { get; }
    }
}
