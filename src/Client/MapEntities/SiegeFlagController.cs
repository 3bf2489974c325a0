/*
 * Shows a siege banner on a claimable map entity while its claim status is anything other than
 * Claimed. The banner is the claiming team's faction prefab, spawned as a child, and the
 * controller also takes that team's color. Status events from the claimable component either spawn
 * a banner or destroy every child. Becoming visible clears the children and rebuilds them. Nothing
 * is spawned or colored while fog hides the entity.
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
    public class SiegeFlagController : TeamColorController
    {
        [InjectOptional]
        private IMapEntity _mapEntity;

        [InjectOptional]
        private IClientAdventureFacade _adventureFacade;
        
        [InjectOptional]
        private IFactionLookup _factionLookup;

        private IClaimableComponent _claimableComponent;
        
        private void Start()
        {
            // Removes any children already present before Refresh decides whether a banner is
            // needed.
            Clear();
            Refresh();
        }

        [Inject]
        public void Initialize()
        {
            if (_adventureFacade != null)
            {
                _claimableComponent = _adventureFacade.MapEntities.GetComponentOf<IClaimableComponent>(_mapEntity);
            }
            
            // An entity that is not claimable never subscribes and never shows a banner.
            if (_claimableComponent == null)
            {
                return;
            }
            _claimableComponent.OnStatusSet += HandleStatusSet;
            Refresh();
        }

        private void Refresh()
        {
            // Any status other than Claimed counts as a siege.
            if (_claimableComponent != null &&_claimableComponent.Status != MapEntityClaimState.Claimed)
            {
                HandleSieged(_claimableComponent.ClaimedTeamId);
            }
        }

        public override void OnDestroy()
        {
            if (_claimableComponent != null)
            {
                _claimableComponent.OnStatusSet -= HandleStatusSet;
            }

            base.OnDestroy();
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            if (fogStatus == FogAffectableStatus.Visible)
            {
                Clear();
                // Clearing first keeps repeated visibility changes from stacking banners.
                Refresh();
            }
            
            base.HandleFogStatusChanged(fogStatus);
        }

        private void HandleStatusSet(MapEntityClaimState state)
        {
            if (state != MapEntityClaimState.Claimed)
            {
                HandleSieged(_claimableComponent.ClaimedTeamId);
            }
            else
            {
                Clear();
            }
        }

        private void Clear()
        {
            // GetComponentsInChildren includes this object's own transform, so that one is
            // skipped. Every descendant is destroyed, whether or not this class spawned it.
            foreach (var t in GetComponentsInChildren<Transform>())
            {
                if (t != transform)
                {
                    Destroy(t.gameObject);
                }
            }
        }

        private void HandleSieged(int claimingTeam)
        {
            // A fogged entity gets neither a banner nor a color; HandleFogStatusChanged rebuilds
            // both once it is visible.
            if (FogStatus != FogAffectableStatus.Visible)
            {
                return;
            }

            // A banner needs the faction lookup, but the team color below is applied without it.
            if (_factionLookup != null)
            {
                var team = _adventureFacade.Teams.Get(claimingTeam);
                if (team != null)
                {
                    var factionDef = _factionLookup.GetFactionVisualDefinition(team.FactionIndex);
                    var banner = factionDef.SiegeBannerPrefab;
                    if (banner != null)
                    {
                        var controller =
                            Instantiate(banner, transform.position, Quaternion.identity, transform);
                        
                        // The banner's local scale, position and rotation are reset, so it sits at
                        // the controller's origin at unit local scale.
                        controller.transform.localScale = Vector3.one;
                        controller.transform.localPosition = Vector3.zero;
                        controller.transform.localRotation = Quaternion.identity;
                    }
                }
            }
            
            var claimingTeamState = _adventureFacade.Teams.Get(claimingTeam);
            if (claimingTeamState != null)
            {
                Color = (claimingTeamState.Color);
            }
        }
    }
}
