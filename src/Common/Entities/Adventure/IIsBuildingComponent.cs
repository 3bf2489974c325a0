/*
 * Map entity component for a building: faction, size, requirements, raze percentage, and a
 * settable state with a change callback. Sell value takes a percentage that defaults to 0.5, and
 * pillage gold is calculated for a given commander id.
 */
using System;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.LevelEditor;

namespace SongsOfConquest.Common.Entities.Adventure
{
	
    public interface IIsBuildingComponent : IMapEntityComponent, IDisposable
    {
        Action<BuildingState> OnStateChanged { get; set; }
        FactionTypes Faction { get; }
        BuildSiteSize Size { get; }
        IBuildingRequirements Requirements { get; }
        Cost GetSellValue(float percentage = 0.5f);
        float RazePercentage { get; }
        BuildingState State { get; set; }

        int CalculateGoldGainedIfPillaged(int commanderId);
    }
}
