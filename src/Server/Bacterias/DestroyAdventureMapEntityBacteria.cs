/*
 * Adventure version of the map entity destroy bacteria; it takes the round number and team lookups
 * from the adventure facade.
 */
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Server.Bacterias {
    public class DestroyAdventureMapEntityBacteria :AbstractDestroyMapEntityBacteria {
        private IServerAdventureFacade _facade;

        public DestroyAdventureMapEntityBacteria(IServerAdventureFacade facade) {
            _facade = facade;
        }

        protected override int GetCurrentRoundNumber() {
            return _facade.Teams.CurrentRound;
        }

        /// <summary>
        /// Does not remove the entity itself; it queues a destroy request with DestroyReason.None
        /// on the change set, so the removal happens when that request is handled.
        /// </summary>
        protected override void DestroyMapEntity(int entityId) {
            BacteriaSystemChangeSet.AddRequest(new DestroyMapEntityCommand.Request(entityId, DestroyReason.None));
        }

        protected override int GetTeamIdForOwner() {
            return _facade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }
    }
}
