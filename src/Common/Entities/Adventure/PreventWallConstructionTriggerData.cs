/*
 * Sets the wall-construction flag on each town map entity that matches Reference, queuing one
 * PreventWallConstructionCommand request per town.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class PreventWallConstructionTriggerData
    {
        [LevelEditor("LevelEditor/TownReference", profile: ContentProfileType.SongsLevelEditor)]
        public TownReference Reference;

        [LevelEditor("LevelEditor/WallsComponentOverridableData/Prevent", profile: ContentProfileType.SongsLevelEditor)]
        public bool PreventWallConstruction;

        public void Trigger(Gamestate.ICommonAdventureFacade adventureFacade, TriggeredCommandsContainer commandsContainer)
        {
            // Several towns may share the reference; if none match, nothing is queued.
            foreach (var townMapEntity in adventureFacade.MapEntities.GetTownsByReference(Reference))
            {
                var request = new PreventWallConstructionCommand.Request()
                {
                    MapEntityId = townMapEntity.Id,
                    PreventWallConstruction = PreventWallConstruction
                };

                commandsContainer.QueueRequest(request);
            }
        }
    }
}
