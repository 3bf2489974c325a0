/*
 * Raises a keyed invalidation with the commander id whenever troops owned by a commander are
 * updated, for caches keyed by commander id. The permutation proxy also chains onto this
 * Invalidate event.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderTroopsChangedPolicy : IInvalidationPolicy<int>, IDisposable
    {
        public Action<int> Invalidate { get; set; }
        public Action InvalidateAll { get; set; }

        [Inject] private ICommonAdventureFacade _adventureFacade;

        [Inject]
        public void Initialize()
        {
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsUpdated;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsUpdated;
        }

        private void HandleTroopsUpdated(OnTroopsUpdatedPayload payload)
        {
            // Troop updates for other parent types are ignored, so ParentId is only ever passed on
            // when it is a commander id.
            if (payload.ParentType == TroopParentType.Commander)
            {
                Invalidate.SafeInvoke(payload.ParentId);
            }
        }
    }
}
