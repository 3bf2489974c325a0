/*
 * Adventure-map variant of the commander stat pass. It takes ids, team ids and the round number
 * from the adventure facade, and it counts down the bacteria's duration on adventure events.
 * Initialization rejects any node whose owner is not a commander state, because the stats property
 * depends on that owner type.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Server.Gamestate;
using System;
using System.Linq;

namespace SongsOfConquest.Server.Bacterias {
    public class AdventurePassCommanderStatsBacteria : AbstractPassCommanderStatsBacteria {
        private IServerAdventureFacade _adventureFacade;

        /// <summary>
        /// Null when the registered owner is not a commander state; HandleInitialize checks the
        /// node's owner for that type before the base setup runs.
        /// </summary>
        private ICommanderState CommanderState => RegisteredOwner as ICommanderState;

        protected override int GenerateUniqueId() {
            return _adventureFacade.GenerateUniqueId();
        }

        protected override ICommanderStats CommanderStats => CommanderState.Stats;

        public AdventurePassCommanderStatsBacteria(IServerAdventureFacade adventureFacade) {
            _adventureFacade = adventureFacade;
        }

        protected override void HandleInitialize() {
            if (!(Node.Owner is ICommanderState)) {
                throw new InvalidOperationException($"Cannot add bacteria on something else than a Commander. Invalid Type:{RegisteredOwner.GetType().FullName}");
            }

            base.HandleInitialize();
        }

        /// <summary>
        /// A new turn decreases a team-round duration at most once per event, and a finalized
        /// battle decreases a battle-count duration.
        /// </summary>
        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args) {
            switch (type) {
                case BacteriaAdventureEventType.AdventureNewTurn:
                    AdventureTurn turn = (AdventureTurn)args;
                    // Walks the turn's teams until it finds the commander's team, and an expired
                    // duration ends the handler before any decrease. Example: the turn has teams 1
                    // and 2, the commander is on team 2 and the type is AdventureTeamRound, so
                    // team 1 is skipped and team 2 decreases the duration once.
                    foreach (AdventureTurnTeamData team in turn.Teams) {
                        if (_bacteriaReference.Duration.HasExpired) {
                            return;
                        }
                        if (_bacteriaReference.Duration.Type == BacteriaDurationType.AdventureTeamRound && team.TeamId == CommanderState.TeamId) {
                            _bacteriaReference.Duration.DecreaseDuration();
                            return;
                        }
                    }
                    break;
                case BacteriaAdventureEventType.AdventureBattleFinalized:
                    // The event args are read as an int array of ids, and the duration drops only
                    // when that array contains this commander's id.
                    if (_bacteriaReference.Duration.Type == BacteriaDurationType.AdventureNumberOfBattles && (args as int[]).Contains(CommanderState.Id)) {
                        _bacteriaReference.Duration.DecreaseDuration();
                    }
                    break;
            }
        }

        protected override int GetCurrentRoundNumber() {
            return _adventureFacade.Teams.CurrentRound;
        }

        protected override int GetTeamIdForOwner() {
            return _adventureFacade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }
    }
}
