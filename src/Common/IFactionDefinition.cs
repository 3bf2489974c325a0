/*
 * A manifestable, tooltip-providing faction definition with a content profile, localization keys,
 * visuals path, faction index, units, a ballista troop reference, a fully-playable flag and an AI
 * scheme.
 */
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Gamestate.Unit;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Tooltip;

namespace SongsOfConquest.Common
{
    public interface IFactionDefinition : IManifestableObject, ITooltipProvider
    {
        public ContentProfileType ContentProfile { get; }
        string NameKey { get; }
        string DescriptionKey { get; }
        string LanguageKey { get; }
        string VisualsPath { get; }

        public int FactionIndex { get; }

        /// <summary>
        /// Units are fetched by 16-bit id or by position, with UnitCount giving the count for
        /// position lookups.
        /// </summary>
        IUnitDefinition GetUnitById(ushort id);
        FactionDefinition.UnitDefinitionEntry GetUnit(int index);

        int UnitCount { get; }

        TroopReference BallistaReference { get; }

        bool FullyPlayable { get; }

        /// <summary>
        /// The plans the AI picks from when it plays this faction.
        /// </summary>
        SongsOfConquest.Common.Ai.Adventure.IAiScheme AiScheme { get; }
    }
}
