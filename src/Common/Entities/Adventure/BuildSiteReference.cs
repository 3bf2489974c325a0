using System;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// The building a town starts with on one of its build sites, as set in the level editor. An
    /// empty reference leaves the site free. An agnostic reference names the building of a
    /// stand-in faction and is converted to the town's real faction when the map starts.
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
        /// Turns an agnostic reference into one for the given faction: the building is swapped for
        /// that faction's building of the same kind and size. References that are not agnostic
        /// are left as they are.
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
