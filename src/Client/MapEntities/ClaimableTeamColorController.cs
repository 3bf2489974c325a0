/*
 * Colors a claimable map entity with the team that owns it. On injection it looks up the entity's
 * claimable and team components, subscribes to claimed-team changes, and refreshes. Refresh
 * prefers the claimable component's claimed team, then the team component's team, and otherwise
 * clears the color. Towns, settlements, buildings and build sites ignore the passed team and show
 * the original owner, or the intended owner when there is no original owner. A missing facade, an
 * unknown team or a neutral team gives color -1. While the entity is fogged, Refresh does nothing;
 * when it becomes visible, Refresh runs again.
 */
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class ClaimableTeamColorController : TeamColorController
    {
        [InjectOptional]
        protected IMapEntity _mapEntity;

        [InjectOptional]
        protected IClientAdventureFacade _adventureFacade;

        private IClaimableComponent _claimableComponent;

        private ITeamComponent _teamComponent;

        private void Start()
        {
            // The color is reset first, so a fogged entity keeps no team color when Refresh
            // returns early.
            HandleClaimedTeamSet(-1);
            Refresh();
        }

        [Inject]
        public void Initialize()
        {
            // Clears any earlier color before the components are looked up.
            HandleClaimedTeamSet(-1);

            if (_adventureFacade != null)
            {
                _claimableComponent = _adventureFacade.MapEntities.GetComponentOf<IClaimableComponent>(_mapEntity);
                _teamComponent = _adventureFacade.MapEntities.GetComponentOf<ITeamComponent>(_mapEntity);
            }

            // Without a claimable component there is no subscription. An entity with only a team
            // component gets its color from Start or from a fog change.
            if (_claimableComponent == null)
            {
                HandleClaimedTeamSet(-1);
                return;
            }
            _claimableComponent.OnClaimedTeamSet += HandleClaimedTeamSet;
            Refresh();
        }

        private void Refresh()
        {
            if (FogStatus != FogAffectableStatus.Visible)
            {
                return;
            }

            if (_claimableComponent != null)
            {
                HandleClaimedTeamSet(_claimableComponent.ClaimedTeamId);
                return;
            }

            if (_teamComponent != null)
            {
                HandleClaimedTeamSet(_teamComponent.TeamId);
                return;
            }

            HandleClaimedTeamSet(-1);
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            if (fogStatus == FogAffectableStatus.Visible)
            {
                Refresh();
            }
            
            // The base handler then pushes the resulting color to the child nodes.
            base.HandleFogStatusChanged(fogStatus);
        }

        public override void OnDestroy()
        {
            if (_claimableComponent != null)
            {
                _claimableComponent.OnClaimedTeamSet -= HandleClaimedTeamSet;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Example: a town whose original owner is team 2 and which is now claimed by team 3 still
        /// shows team 2's color.
        /// </summary>
        protected virtual void HandleClaimedTeamSet(int teamId)
        {
            if (_mapEntity != null && _claimableComponent != null)
            {
                if (_mapEntity.Category == MapEntityCategory.Town ||
                    _mapEntity.Category == MapEntityCategory.Settlement ||
                    _mapEntity.Category == MapEntityCategory.Building ||
                    _mapEntity.Category == MapEntityCategory.BuildSite)
                {
                    // ALWAYS use the original claim team color
                    teamId = _claimableComponent.OriginalOwnerTeamId;

                    // We may not have an original claim team, fall back to the intended claim team
                    if (teamId == -1)
                    {
                        teamId = _claimableComponent.IntendedOwnerTeamId;
                    }
                }
            }

            if (_adventureFacade == null)
            {
                // Color -1 means no team color; TeamColorMeshNode hides its renderer for negative
                // values.
                Color = -1;
                return;
            }

            var team = _adventureFacade.Teams.Get(teamId);
            if (team == null || team.GetIsNeutral())
            {
                Color = -1;
                return;
            }
            
            Color = team.Color;
        }
    }
}
