/*
 * Clears all cached AI input whenever a SetMagicGateStatusCommand.Response passes through the
 * adventure command stream. All other responses are ignored.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class MagicGateStateChangedPolicy : IInvalidationPolicy, IDisposable
    {
        public Action InvalidateAll { get; set; }
        [Inject] private Gamestate.ICommonAdventureFacade _adventureFacade;
        
        [Inject]
        public void Initialize()
        {
            _adventureFacade.Commands.OnCommand += HandleCommand;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnCommand -= HandleCommand;
        }

        private void HandleCommand(Fennelia.Networking.ICommandResponse response)
        {
            // Only the response type is checked, so a status change on any gate clears everything.
            if (response is SetMagicGateStatusCommand.Response)
            {
                InvalidateAll.SafeInvoke();
            }
        }
    }
}
