/*
 * Listens to every adventure command response and clears all cached AI input only when the claimed
 * map entity has a beacon component. Claims of other entities, and all other commands, leave the
 * cache as it is.
 */
using System;
using Cysharp.Threading.Tasks;
using Fennelia.AtmosphereNS;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class BeaconClaimedPolicy : IInvalidationPolicy, IDisposable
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

        private void HandleCommand(ICommandResponse response)
        {
            if (response is Entities.Adventure.ClaimMapEntityCommand.Response claimResponse)
            {
                // The entity is looked up by the id in the response. If the lookup returns null,
                // nothing is invalidated.
                var mapEntity = _adventureFacade.MapEntities.Get(claimResponse.MapEntityId);
                if (mapEntity != null && mapEntity.HasComponent<IBeaconComponent>())
                {
                    InvalidateAll?.Invoke();
                }
            }
        }
    }
}
