/*
 * Spawns a commander from a manually triggered spawn point. Trigger finds the first map entity
 * whose spawn-point component is Manual and has data.Identifier, then checks and raises that
 * component's spawn count. It then queues a SpawnCommanderCommand request built from the
 * component's settings, with reason FreeSpawn. The owner passed to the spawn point is the team
 * that has claimed the spawn point's entity.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class SpawnCommanderTriggerData
    {
        public const string None = "NoTrigger";

        public string Identifier;

        public void Trigger(ICommonAdventureFacade adventureFacade, TriggeredCommandsContainer triggeredCommandsContainer, SpawnCommanderTriggerData data)
        {
            // Only the first match is used; any later spawn points sharing the identifier are
            // ignored.
            var mapEntity = adventureFacade.MapEntities
                .GetAllEntitiesWithComponent<ICommanderSpawnpointComponent>()
                .FirstOrDefault(x =>
                {
                    var component = x.GetComponent<ICommanderSpawnpointComponent>();
                    return component.Type == CommanderSpawnPointType.Manual && component.Identifier == data.Identifier;
                });

            if (mapEntity == null)
            {
                UnityEngine.Debug.LogError($"Unable to find a spawn point with identifier: {data.Identifier}");
                return;
            }

            var commanderSpawnpointComponent = mapEntity.GetComponent<ICommanderSpawnpointComponent>();

            // This is the cap: with MaxSpawnCount 2 and two spawns already done, the trigger does
            // nothing further.
            if (commanderSpawnpointComponent.CurrentSpawnCount >= commanderSpawnpointComponent.MaxSpawnCount)
            {
                return;
            }

            // The count rises before the request is queued, so a second firing already sees the
            // new count and stops at the cap.
            commanderSpawnpointComponent.CurrentSpawnCount++;

            var owner = mapEntity.GetComponent<IClaimableComponent>();

            var request = SpawnCommanderCommand.Request.FromSpawnPoint(
                new CommanderSpawnPoint(commanderSpawnpointComponent.Identifier,
                    commanderSpawnpointComponent.Type,
                    mapEntity.Position + commanderSpawnpointComponent.PositionOffset,
                    commanderSpawnpointComponent.Commander,
                    commanderSpawnpointComponent.GetData(),
                    commanderSpawnpointComponent.AiBehavior,
                    owner.ClaimedTeamId,
                    commanderSpawnpointComponent.Triggers,
                    commanderSpawnpointComponent.BattleMapName,
                    commanderSpawnpointComponent.BattleMusic,
                    commanderSpawnpointComponent.BattleSurrounding,
                    commanderSpawnpointComponent.WielderVault,
                    commanderSpawnpointComponent.Direction),
                SpawnCommanderCommand.SpawnCommanderReason.FreeSpawn);

            triggeredCommandsContainer.QueueRequest(request);
        }
    }
}
