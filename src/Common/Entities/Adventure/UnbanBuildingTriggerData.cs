/*
 * Serializable settings for unbanning a building: a team id and a building reference, which
 * defaults to one built from AdventureMapEntities.Building.
 */
using SongsOfConquest.LevelEditor;
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class UnbanBuildingTriggerData
    {
        public Int32 TeamId;
        public BuildingReference Building = new BuildingReference(AdventureMapEntities.Building);
    }
}
