/*
 * Server variant that sends the stamp command once on Initialize and again whenever the entity's
 * claim, level or wall level changes. The handlers subscribed in Initialize are removed in Dispose
 * behind the same null checks, so a component present at start is unsubscribed at the end.
 */
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public class ServerStampComponent : CommonStampComponent,
        IServerMapEntityComponent
    {
        public override void Initialize()
        {
            base.Initialize();

            if (_claimableComponent != null)
            {
                _claimableComponent.OnClaimedTeamSet += HandleClaimed;
            }

            if (_levelComponent != null)
            {
                _levelComponent.OnLevelSet += HandleNewLevel;
            }

            if (_wallsComponent != null)
            {
                _wallsComponent.OnLevelSet += HandleNewLevel;
            }

            // The first send makes the map reflect the owner and levels the entity starts with.
            Refresh();
        }

        public override void Dispose()
        {
            base.Dispose();

            if (_claimableComponent != null)
            {
                _claimableComponent.OnClaimedTeamSet -= HandleClaimed;
            }

            if (_levelComponent != null)
            {
                _levelComponent.OnLevelSet -= HandleNewLevel;
            }

            if (_wallsComponent != null)
            {
                _wallsComponent.OnLevelSet -= HandleNewLevel;
            }
        }

        void HandleClaimed(int teamId)
        {
            Refresh();
        }

        /// <summary>
        /// The old and new levels are ignored; any level or wall change repaints the whole stamp.
        /// </summary>
        void HandleNewLevel(int oldLevel, int newLevel)
        {
            Refresh();
        }

        void Refresh()
        {
            // The team comes from the facade's owning-team lookup, not from the claimable fields
            // that GetValueUpdates reads.
            var teamId = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);

            _commandProcessor.SendRequest(GetStampRequest(teamId));
        }

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
