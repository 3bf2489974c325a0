/*
 * Clears all cached AI input at the start of each adventure turn by handling the command stream's
 * OnNewTurn event. Initialize subscribes after injection and Dispose unsubscribes.
 */
using System;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class NewAdventureTurnPolicy : IInvalidationPolicy, IDisposable
    {
        public Action InvalidateAll { get; set; }
        
        [Inject] private Gamestate.ICommonAdventureFacade _adventureFacade;

        [Inject]
        public void Initialize()
        {
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
        }

        /// <summary>
        /// The payload is not read: every new turn triggers the same full invalidation.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            InvalidateAll.SafeInvoke();
        }
    }
}
