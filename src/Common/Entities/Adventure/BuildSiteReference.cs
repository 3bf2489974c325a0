using System;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// The building a town starts with on one of its build sites, as set in the level editor.
    /// </summary>
    [Serializable]
    public class BuildSiteReference
    {
        public bool IsAgnostic;
        public FactionTypes Faction;
        public BuildSiteSize Size;
        public bool IsEmpty;
        public AdventureMapEntities Building;

        /// <summary>
        /// Turns an agnostic reference into one for the given faction; others are left as they are.
        /// </summary>
        public void ConvertAgnostic(int factionIndex, IConvertTownTable convertTownTable)
        {
            if (!IsAgnostic)
            {
                return;
            }

            if (!IsEmpty)
            {
                Building = convertTownTable.Convert(Building, factionIndex);
            }

            Faction = factionIndex.GetFactionTypeFromIndex();
            IsAgnostic = false;
        }
    }
}
