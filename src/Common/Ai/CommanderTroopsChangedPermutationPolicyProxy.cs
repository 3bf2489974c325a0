/*
 * Turns per-commander troop-change notifications from CommanderTroopsChangedPolicy into
 * invalidations of ordered commander pairs. A cache keyed by (commander, commander) then drops
 * every entry that involves the changed commander. Its events only arrive once that policy has run
 * its own Initialize and subscribed to troop updates.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderTroopsChangedPermutationPolicyProxy : IInvalidationPolicy<(int, int)>, IDisposable
    {
        public Action<(int, int)> Invalidate { get; set; }
        public Action InvalidateAll { get; set; }

        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private CommanderTroopsChangedPolicy _commanderTroopsChangedPolicy;

        [Inject]
        public void Initialize()
        {
            _commanderTroopsChangedPolicy.Invalidate += HandleInvalidation;
        }

        public void Dispose()
        {
            _commanderTroopsChangedPolicy.Invalidate -= HandleInvalidation;
        }

        private void HandleInvalidation(int commanderId)
        {
            InvokeForPermutations(commanderId);
        }
        
        /// <summary>
        /// Pairs the changed id with every commander, in both orders. With commanders 1, 2, 3 and
        /// id 2 this raises (2,1), (1,2), (2,2), (2,2), (2,3), (3,2), so the self pair comes twice.
        /// No alive or empty filter is applied here.
        /// </summary>
        private void InvokeForPermutations(int commanderId)
        {
            var commanders = _adventureFacade.Commanders.All;
            foreach (var commanderState in commanders)
            {
                Invalidate.SafeInvoke((commanderId, commanderState.Id));
                Invalidate.SafeInvoke((commanderState.Id, commanderId));
            }
        }
    }
}
