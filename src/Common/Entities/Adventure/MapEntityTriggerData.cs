/*
 * Enables or disables every map entity registered under Reference's name, queuing one request per
 * entity.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class MapEntityTriggerData
    {
        public MapEntityReference Reference;
        public bool Enabled;

        public void Trigger(ICommonAdventureFacade adventureFacade, TriggeredCommandsContainer commandsContainer)
        {
            // Get may return several entities for one name; if it returns none, nothing is queued.
            foreach (var mapEntity in adventureFacade.MapEntities.Get(Reference.name))
            {
                // Enabled chooses which command type is queued for each entity.
                if (Enabled)
                {
                    commandsContainer.QueueRequest(new Adventure.EnableMapEntityCommand.Request(mapEntity.Id));
                }
                else
                {
                    commandsContainer.QueueRequest(new Adventure.DisableMapEntityCommand.Request(mapEntity.Id));
                }
            }
        }
    }
}
