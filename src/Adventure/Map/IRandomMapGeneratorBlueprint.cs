/*
 * Describes a blueprint as read-only data: identity, version, enabled flag, starting team
 * resources and its regions, with TryGetRegion finding a region by identifier.
 */
using SongsOfConquest.Common.Gamestate;
using System;

namespace SongsOfConquest.Adventure.Map
{
    public interface IRandomMapGeneratorBlueprint
    {
        string identifier { get; }
        string name { get; }
        bool enabled { get; }
        Version version { get; }
        TeamResourcesState startingResources { get; }
        RandomMapGeneratorBlueprintRegion[] regions { get; }
        bool TryGetRegion(string identifier, out RandomMapGeneratorBlueprintRegion region);
    }
}
