/*
 * Declares random adventure map generation: both Generate overloads asynchronously yield a
 * MapFormat from a seed, layout, sublayout index, win conditions and player factions. Helpers
 * build layout metadata, list all random maps and draw a layout minimap.
 */
using Fennelia.MapGenerator;
using Fennelia.Utilities;
using SongsOfConquest.Common.Map;
using UnityEngine;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Adventure.Map
{
    public interface IRandomMapGenerator
    {
        Async<AsyncResponse<MapFormat>> Generate(uint seed, IRandomMapGeneratorLayout layout, int sublayout, AdventureWinCondition[] winConditions, IRandomMapGeneratorBlueprint blueprint, FactionTypes[] playerFactions);
        /// <summary>
        /// Takes the layout by string instead of as an object, and has no blueprint parameter.
        /// </summary>
        Async<AsyncResponse<MapFormat>> Generate(uint seed, string layout, int sublayout, AdventureWinCondition[] winConditions, FactionTypes[] playerFactions);
        MapFormat.AdventureMapMetadata GenerateMetadata(string layoutName);
        Async<MapProviderData[]> GetAllRandomMapsData();
        Texture GenerateMinimap(MapGeneratorLayout layout);
    }
}
