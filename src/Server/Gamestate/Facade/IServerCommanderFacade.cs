/*
 * Creates commanders on the server, either as a bare state for a team or in full. Full creation
 * returns a CommanderPayload holding the commander, its artifacts, troops and AI behavior
 * references. It also takes AI difficulty settings and a flag for random commanders.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    /// <summary>
    /// Bundles a commander with its artifacts, troops and AI behaviors, as returned by the
    /// CreateInFull and CreateStartingCommanderInFull methods.
    /// </summary>
    public struct CommanderPayload
    {
        public ICommanderState commander;
        public IArtifactState[] artifacts;
        public ITroopState[] troops;

        public AiBehaviorReference[] aiBehaviors;
    }

    public interface IServerCommanderFacade : ICommonCommanderFacade
    {
        ICommanderState Create(int teamId, CommanderReference reference);

        CommanderPayload CreateInFull(
            CommanderReference commanderReference,
            int teamId,
            Vector2Int spawnPosition,
            IAiAdventureDifficultySettings aiAdventureDifficultySettings,
            bool isRandom = false
            );

        /// <summary>
        /// This overload takes a spawn point in place of a team id and position. isRandom defaults
        /// to false in all three full creators.
        /// </summary>
        CommanderPayload CreateInFull(
            CommanderReference commanderReference,
            CommanderSpawnPoint spawnPoint,
            IAiAdventureDifficultySettings aiAdventureDifficultySettings,
            bool isRandom = false
            );

        CommanderPayload CreateStartingCommanderInFull(
            CommanderReference commanderReference,
            CommanderSpawnPoint spawnPoint,
            IAiAdventureDifficultySettings aiAdventureDifficultySettings,
            bool isRandom = false
            );
    }

}
