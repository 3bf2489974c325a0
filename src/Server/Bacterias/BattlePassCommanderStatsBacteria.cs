/*
 * Battle variant of the commander stat pass. Ids come from the battle facade, team ids from its
 * bacteria service, and the round number from the battle queue. Both event handlers stay as the
 * base class's empty ones, so nothing in this class decreases the duration during battle.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Gamestate;
using System;

namespace SongsOfConquest.Server.Bacterias {
    public class BattlePassCommanderStatsBacteria : AbstractPassCommanderStatsBacteria {
        private IServerBattleFacade _battleFacade;

        private ICommanderState CommanderState => RegisteredOwner as ICommanderState;

        protected override int GenerateUniqueId() {
            return _battleFacade.GenerateUniqueId();
        }

        protected override ICommanderStats CommanderStats => CommanderState.Stats;

        public BattlePassCommanderStatsBacteria(IServerBattleFacade battleFacade) {
            _battleFacade = battleFacade;
        }

        protected override void HandleInitialize() {
            // The owner must be a commander state, because CommanderStats reads the stats through
            // that cast.
            if (!(Node.Owner is ICommanderState)) {
                throw new InvalidOperationException($"Cannot add bacteria on something else than a Battle Commander. Invalid Type:{RegisteredOwner.GetType().FullName}");
            }

            base.HandleInitialize();
        }

        protected override int GetTeamIdForOwner() {
            return _battleFacade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }

        protected override int GetCurrentRoundNumber() {
            return _battleFacade.Queue.CurrentRound;
        }
    }
}
