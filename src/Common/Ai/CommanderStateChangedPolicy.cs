/*
 * Clears all cached AI input each time a commander's internal state changes, whichever commander
 * it is and whatever changed. Initialize subscribes after injection and Dispose removes the
 * subscription.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderStateChangedPolicy : IInvalidationPolicy, IDisposable
    {
        public Action InvalidateAll { get; set; }
        
        [Inject] private ICommonAdventureFacade _adventureFacade;

        [Inject]
        public void Initialize()
        {
            _adventureFacade.Commands.OnCommanderInternalStateChanged += HandleCommanderStateChanged;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnCommanderInternalStateChanged -= HandleCommanderStateChanged;
        }

        /// <summary>
        /// The changed state is not inspected, and the null-conditional call skips the work when
        /// nothing is attached to InvalidateAll.
        /// </summary>
        private void HandleCommanderStateChanged(ICommanderState commanderState)
        {
            InvalidateAll?.Invoke();
        }
    }
}
