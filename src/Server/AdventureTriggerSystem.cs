/*
 * Builds the adventure-map trigger system from two entries that share the server facade:
 * map-entity triggers and commander area triggers. It wraps trigger positions into
 * AdventureTriggerCommand requests.
 */
using Zenject;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Server.Commanders;
using SongsOfConquest.Server.Entities;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using UnityEngine;

namespace SongsOfConquest.Server
{
    public class AdventureTriggerSystem : AbstractTriggerSystem
    {
        public AdventureTriggerSystem(IServerAdventureFacade facade, IServerComponentTriggerController triggerController)
        {
            // The map-entity entry is added first, so its commands reach the response builder
            // before any commander area-trigger commands.
            Add(new AdventureMapEntityTriggerSystem(facade));
            Add(new AdventureCommanderTriggerSystem(facade, triggerController));
        }

        public override ICommandRequest CreateTriggerRequest(int commanderId, Vector2Int position, Vector2Int startingPosition)
        {
            return new AdventureTriggerCommand.Request(commanderId, position, startingPosition);
        }
    }
}
