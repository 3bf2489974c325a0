/*
 * Grows its owner's troop size by a percentage each time a configured adventure event fires. It
 * does this by queuing a hostile growth request instead of using modifiers. The growth multiplier
 * is read once from the map settings at construction, and the event type comes from the
 * installer's binding.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Server.Bacterias {
    /// <summary>
    /// Increases the size of hostile.
    /// </summary>
    public class IncreaseTroopSizeBacteria : AbstractBacteria {
        /// <summary>
        /// Read once in the constructor, so later changes to the map setting do not affect an
        /// existing instance.
        /// </summary>
        private readonly float _increasePercent;
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly BacteriaAdventureEventType _increaseEvent;
        public IncreaseTroopSizeBacteria(ICommonAdventureFacade adventureFacade, BacteriaAdventureEventType increaseEvent) {
            _adventureFacade = adventureFacade;
            _increaseEvent = increaseEvent;

            _increasePercent = _adventureFacade.MapSettings.HostileGrowthRate.GetMultiplier();
        }

        public override bool ContainsGlobals => false;
        public override bool IsBasedOnDynamicData => false;

        public override void ApplyGlobalModifiers() {
            // no modifiers for this bacteria
        }

        public override void ApplyInheritanceModifiers() {
            // no modifiers for this bacteria
        }

        public override void RemoveAllModifiers() {
            // no modifiers for this bacteria
        }

        protected override int GetCurrentRoundNumber() {
            return _adventureFacade.Teams.CurrentRound;
        }

        protected override int GetTeamIdForOwner() {
            return _adventureFacade.Bacterias.GetTeamIdForOwner(RegisteredOwner);
        }

        protected override void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args) {
            // no support for this feature in battle
        }

        protected override void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args) {
            // Other event types are ignored, and a multiplier of zero or less turns the bacteria
            // off. Example: with a multiplier of 0.1 and a matching event, a request for the
            // owner's id and 0.1 is queued; with 0, nothing is queued.
            if (type != _increaseEvent || _increasePercent <= 0f) {
                return;
            }

            // The request goes on the change set, so one growth is queued for each matching event
            // and runs when that command is processed.
            BacteriaSystemChangeSet.AddRequest(new HostileGrowthCommand.Request(RegisteredOwner.Id, _increasePercent));
        }
    }
}
