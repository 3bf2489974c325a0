/*
 * Keeps a fog renderer in step with the local team's explored tiles and with the fog actors that
 * commander and map-entity view managers report. Game-command and view-manager events do not
 * change the fog directly: they queue actors to add or remove, or raise the full-refresh flag.
 * Tick applies those queues only after scene loading has finished and while the fog team is the
 * team in control, rebuilds the fog texture when something changed, and then updates each
 * affectable's fog status and frustum culling. Fog bytes read as 0 for full fog, 255 for visible
 * and any other value for partial fog.
 */
using Fog;
using global::Fog;
using Fennelia.Cartography;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Entities.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class FogManager : IFogManager, IInitializable, ITickable, IDisposable
    {
        /// <summary>
        /// World-space distance added to the side frustum planes, so views just outside the screen
        /// still count as inside and are not culled at the edge.
        /// </summary>
        private const float CULLING_PADDING = 4.0f;

        private readonly IFogRenderer _fogRenderer;
        private readonly FogSettings _settings;
        private readonly IClientAdventureFacade _adventureFacade;
        private readonly ICartographyConverter _converter;
        private readonly ICommanderViewManager _commanderViewManager;
        private readonly IAdventureMapEntityViewManager _mapEntityViewManager;
        private readonly ISceneLoadingWaiter _loadingWaiter;
        private readonly ICartographyFacade _cartographyFacade;

        /// <summary>
        /// Set by state changes, team changes, area triggers and the loading callback; the next
        /// Tick that is allowed to run re-collects every actor and rebuilds the fog, then clears
        /// the flag.
        /// </summary>
        private bool _doFullRefresh;
        private bool _isLocalTeamInControl = false;
        private bool _hasFinishedLoading = false;
        private FogManagerState _state;

        /// <summary>
        /// Stays -1 until Initialize finds a local team.
        /// </summary>
        private int _currentFogTeam = -1;
        /// <summary>
        /// An id is kept in at most one of these two dictionaries: each add loop in Tick removes
        /// the id from the other one.
        /// </summary>
        private Dictionary<int, IFogActor> _currentActors = new();
        private Dictionary<int, IFogAffectable> _currentAffectables = new();

        /// <summary>
        /// These queues are filled by event handlers and only applied inside Tick, after removals
        /// are processed, so a remove and a re-add in the same frame end with the actor added.
        /// </summary>
        private HashSet<IFogActor> _actorsToAdd = new();
        private HashSet<IFogActor> _affectablesToAdd = new();
        private List<int> _actorsToRemove = new();

        /// <summary>
        /// Reused every frame by RecalculateFrustumPlanes to avoid allocating a new array.
        /// </summary>
        private Plane[] _cameraFrustumPlanes = new Plane[6];

        /// <summary>
        /// Get the width map
        /// </summary>
        public int width { get { return _fogRenderer.width; } }

        /// <summary>
        /// Get the height of the map
        /// </summary>
        public int height { get { return _fogRenderer.height; } }

        public bool Visible { get; set; } = true;

        public Action onFogUpdated { get; set; }

        public FogManagerState State
        {
            get
            {
                return _state;
            }
            set
            {
                // The previous value is kept so a full refresh is only requested when the state
                // actually changes, not when the same state is assigned again.
                FogManagerState lastState = _state;
                _state = value;

                if (value == FogManagerState.ShowEverything)
                {
                    _fogRenderer.State = FogRendererState.ShowEverything;

                    // Statuses are re-evaluated right away rather than on the next Tick, using
                    // whatever the renderer returns in its show-everything state.
                    foreach (var affectable in _currentAffectables.Values)
                    {
                        SetFogOfWarAffectableStatus(affectable);
                    }

                    foreach (var actor in _currentActors.Values)
                    {
                        SetFogOfWarAffectableStatus(actor);
                    }
                }
                else
                {
                    _fogRenderer.State = FogRendererState.Default;
                }

                if (lastState != _state)
                {
                    _doFullRefresh = true;
                }
            }
        }

        [Inject]
        public FogManager(IFogRenderer fogRenderer,
                          FogSettings settings,
                          IClientAdventureFacade adventureFacade,
                          ICartographyConverter converter,
                          ICommanderViewManager commanderViewManager,
                          IAdventureMapEntityViewManager mapEntityViewManager,
                          ISceneLoadingWaiter loadingWaiter,
                          ICartographyFacade cartographyFacade,
                          IGameConfig gameConfig)
        {
            _fogRenderer = fogRenderer;
            _settings = settings;
            _adventureFacade = adventureFacade;
            _converter = converter;
            _commanderViewManager = commanderViewManager;
            _mapEntityViewManager = mapEntityViewManager;
            _loadingWaiter = loadingWaiter;
            _cartographyFacade = cartographyFacade;

            // The renderer texture is sized to match the level's tile grid, so GetFog(x, y) takes
            // tile coordinates.
            _fogRenderer.SetResolution(_adventureFacade.Level.Width, _adventureFacade.Level.Height);

            // With the config flag set, fog is never drawn and every actor is treated as visible.
            // At this point both dictionaries are still empty, so the setter only changes the
            // renderer state.
            if (gameConfig.GetValue<bool>("general.disableFog", false))
            {
                Visible = false;
                State = FogManagerState.ShowEverything;
            }
        }

        // SUBSCRIBES, UNSUBSCRIBES --------------------------------------------
        public void Initialize()
        {
            // Picks the first local team as the fog team, so fog can be drawn from its exploration
            // data before any team takes control.
            foreach (ITeamState teamState in _adventureFacade.Teams.All)
            {
                int teamId = teamState.Id;

                if (_adventureFacade.Teams.GetIsLocal(teamId))
                {
                    _currentFogTeam = teamId;
                    break;
                }
            }

            // Runs after the scene has loaded. When another team is acting, the local team's
            // exploration data is shown at once; no actors have been collected yet, because Tick
            // returns early until _hasFinishedLoading is true. Otherwise the fog team is set to
            // the local team in control.
            _loadingWaiter.Wait(() =>
            {
                if (!_adventureFacade.Teams.IsCurrentLocal)
                {
                    _doFullRefresh = true;
                    RefreshFog();
                }
                else
                {
                    UpdateCurrentFogTeam(_adventureFacade.Teams.LocalTeamInControlId);
                }

                _hasFinishedLoading = true;
            });

            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnTrigger += HandleAreaTrigger;
            _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;

            _mapEntityViewManager.OnFogActorAdded += HandleMapEntityViewAdded;
            _mapEntityViewManager.OnFogActorRemoved += HandleMapEntityViewRemoved;
            _mapEntityViewManager.OnAllFogActorsReinitialized += HandleAllFogActorsReinitialized;
            _commanderViewManager.OnFogActorAdded += HandleCommanderViewAdded;
            _commanderViewManager.OnFogActorRemoved += HandleCommanderViewRemoved;
        }

        /// <summary>
        /// The first alive local team in the new turn becomes the fog team. When that team is not
        /// the one in control, Tick only renders the existing fog until control returns.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            foreach (var teamData in payload.NewTurn.Teams)
            {
                if (teamData.IsAlive && _adventureFacade.Teams.GetIsLocal(teamData.TeamId))
                {
                    UpdateCurrentFogTeam(teamData.TeamId);
                    return;
                }
            }
        }

        /// <summary>
        /// Order matters: removals, then actor adds, then affectable adds, then the fog rebuild,
        /// then status and culling updates, so every status is read from fog that already includes
        /// this frame's actors.
        /// </summary>
        public void Tick()
        {
            // Wait until the scene is finished loading and the local team is in control to run logic
            if (!_hasFinishedLoading)
            {
                return;
            }

            // Always render the fog, which is either one of these:
            //  1. The fog that was calculated when the levels's map loaded while we're waiting for the local team to be in control
            //  2. The fog for the local team if we are waiting for another team to spectate
            RenderFog();

            if (!_isLocalTeamInControl)
            {
                return;
            }

            bool needsFullRefresh = false;

            // Do the setup that ordinarily would happen when the local team first gets in control
            if (_doFullRefresh)
            {
                // Full refresh discards all tracked and queued actors and collects them again from
                // both view managers, classifying each one against the current fog team.
                _currentActors.Clear();
                _currentAffectables.Clear();
                _actorsToRemove.Clear();
                _actorsToAdd.Clear();
                _affectablesToAdd.Clear();

                foreach (var actor in _commanderViewManager.GetFogOfWarActors())
                {
                    AddAsActorOrAffectable(actor);
                }

                foreach (var actor in _mapEntityViewManager.GetFogActors())
                {
                    AddAsActorOrAffectable(actor);
                }
            }

            // Remove any actors that were destroyed in the last tick
            foreach (var actorId in _actorsToRemove)
            {
                // A removed actor no longer lights up its area, so the fog must be rebuilt. Its
                // own status is set from the current fog.
                if (_currentActors.TryGetValue(actorId, out IFogActor actor))
                {
                    _currentActors.Remove(actorId);
                    SetFogOfWarAffectableStatus(actor);
                    needsFullRefresh = true;
                }

                _currentAffectables.Remove(actorId);
            }

            // Setup any new actors that were added in the last tick
            foreach (var actor in _actorsToAdd)
            {
                if (actor != null)
                {
                    int actorId = actor.Id;

                    // TryAdd keeps an entry that is already there. The actor's own tiles are
                    // visible to its team, and marking it dirty makes the check below trigger a
                    // rebuild if it is active.
                    _currentActors.TryAdd(actorId, actor);
                    actor.HandleIsVisible();
                    actor.IsDirty = true;

                    _currentAffectables.Remove(actorId);
                }
            }

            // Setup any new affectables that were added in the last tick
            foreach (var actor in _affectablesToAdd)
            {
                if (actor != null)
                {
                    int actorId = actor.Id;

                    // Status is only set the first time an id is added. A duplicate add does not
                    // evaluate the status again.
                    if (_currentAffectables.TryAdd(actorId, actor))
                    {
                        SetFogOfWarAffectableStatus(actor);
                    }

                    _currentActors.Remove(actorId);
                }
            }

            _actorsToAdd.Clear();
            _affectablesToAdd.Clear();
            _actorsToRemove.Clear();

            // Determine if the fog needs updated
            needsFullRefresh |= _doFullRefresh
                             || _currentActors.Values.Any(a => a.IsActive && a.IsDirty);

            if (needsFullRefresh)
            {
                RefreshFog();
            }

            RecalculateFrustumPlanes();

            // Update visibility status of affectables
            foreach (var affectable in _currentAffectables.Values)
            {
                // After a rebuild, RefreshFog has already set every affectable's status, so only
                // dirty affectables need re-evaluating on frames without one.
                if (!needsFullRefresh && affectable.IsDirty)
                {
                    SetFogOfWarAffectableStatus(affectable);
                }

                // Objects in full fog get no frustum update.
                if (!affectable.IsDisposed && affectable.Status != FogAffectableStatus.FullFog)
                {
                    affectable.HandleIsInFrustum(GeometryUtility.TestPlanesAABB(_cameraFrustumPlanes, affectable.ColliderBounds));
                }
            }

            foreach (var actor in _currentActors.Values)
            {
                // Actor dirtiness is consumed here, after the rebuild check has used it.
                actor.IsDirty = false;

                if (!actor.IsDisposed)
                {
                    actor.HandleIsInFrustum(GeometryUtility.TestPlanesAABB(_cameraFrustumPlanes, actor.ColliderBounds));
                }
            }

            _doFullRefresh = false;
        }

        /// <summary>
        /// Draws the same fog mesh for the main camera and, when a lightmap camera exists, twice
        /// more with the lightmap and partial-fog materials on that camera's layer, shifted by
        /// LightmapOffset.
        /// </summary>
        private void RenderFog()
        {
            if (!Visible)
            {
                return;
            }

            _fogRenderer.Render();

            Draw(_fogRenderer.Mesh, _settings.FogMaterial, _settings.FogLayer, Camera.main, default);

            if (_cartographyFacade.LightmapCamera is not null)
            {
                Draw(_fogRenderer.Mesh, _settings.FogLightmapMaterial, _cartographyFacade.LightmapCamera.Layer, _cartographyFacade.LightmapCamera.Camera, _settings.LightmapOffset);
            }

            if (_cartographyFacade.LightmapCamera is not null)
            {
                Draw(_fogRenderer.Mesh, _settings.FogPartialMaterial, _cartographyFacade.LightmapCamera.Layer, _cartographyFacade.LightmapCamera.Camera, _settings.LightmapOffset);
            }
        }

        private void RecalculateFrustumPlanes()
        {
            // Unity's plane normals point into the frustum, so increasing a plane's distance
            // pushes it outward. Near and far planes are left unpadded.
            GeometryUtility.CalculateFrustumPlanes(Camera.main, _cameraFrustumPlanes);

            // Expand the frustum a bit for when we're culling actors
            _cameraFrustumPlanes[(int)PerspectiveCameraPlane.Left].distance += CULLING_PADDING;
            _cameraFrustumPlanes[(int)PerspectiveCameraPlane.Right].distance += CULLING_PADDING;
            _cameraFrustumPlanes[(int)PerspectiveCameraPlane.Top].distance += CULLING_PADDING;
            _cameraFrustumPlanes[(int)PerspectiveCameraPlane.Bottom].distance += CULLING_PADDING;
        }

        /// <summary>
        /// Draws the mesh for the given camera only, with no rotation, no shadows and the first
        /// submesh, placed at offset.
        /// </summary>
        private void Draw(Mesh mesh, Material material, int layer, Camera camera, Vector3 offset)
        {
            Graphics.DrawMesh(
                mesh,
                offset,
                Quaternion.identity,
                material,
                layer,
                camera,
                0, // submeshIndex
                null, // materialProperties
                false, // castsShadows
                false // receiveShadows
            );
        }

        /// <summary>
        /// Unsubscribes the same nine handlers added in Initialize, then releases the renderer.
        /// </summary>
        public void Dispose()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnTrigger -= HandleAreaTrigger;
            _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;

            _mapEntityViewManager.OnFogActorAdded -= HandleMapEntityViewAdded;
            _mapEntityViewManager.OnFogActorRemoved -= HandleMapEntityViewRemoved;
            _mapEntityViewManager.OnAllFogActorsReinitialized -= HandleAllFogActorsReinitialized;
            _commanderViewManager.OnFogActorAdded -= HandleCommanderViewAdded;
            _commanderViewManager.OnFogActorRemoved -= HandleCommanderViewRemoved;

            _fogRenderer.Dispose();
        }

        // EVENT HANDLERS ------------------------------------------------------
        private void HandleAllFogActorsReinitialized()
        {
            // Only handled while some local team is in control; otherwise the current fog team and
            // actors are kept.
            if (_adventureFacade.Teams.LocalTeamInControl != null)
            {
                UpdateCurrentFogTeam(_adventureFacade.Teams.LocalTeamInControlId);
            }
        }

        private void UpdateCurrentFogTeam(int teamId)
        {
            _currentFogTeam = teamId;
            _doFullRefresh = true;

            // Tick processes actors only when the new fog team is the team currently in control.
            _isLocalTeamInControl = _adventureFacade.Teams.LocalTeamInControlId == _currentFogTeam;
        }

        private void HandleMapEntityViewAdded(int mapEntityId)
        {
            IFogActor mapEntityFogActor = _mapEntityViewManager.GetFogActor(mapEntityId);
            AddAsActorOrAffectable(mapEntityFogActor);
        }

        private void HandleMapEntityViewRemoved(int mapEntityId)
        {
            _actorsToRemove.Add(mapEntityId);
        }

        private void HandleAreaTrigger(OnTriggerPayload payload)
        {
            _doFullRefresh = true;
        }

        private void HandleCommanderViewAdded(int commanderId)
        {
            IFogActor commanderFogActor = _commanderViewManager.GetFogActor(commanderId);
            AddAsActorOrAffectable(commanderFogActor);
        }

        /// <summary>
        /// A claim can change the entity's owner, so it is removed and classified again against the
        /// fog team. If its view still exists, the re-add queued here wins, because Tick processes
        /// removals before additions.
        /// </summary>
        private void HandleMapEntityClaimed(OnMapEntityClaimedPayload payload)
        {
            _actorsToRemove.Add(payload.MapEntityId);

            IFogActor mapEntityFogActor = _mapEntityViewManager.GetFogActor(payload.MapEntityId);

            if (mapEntityFogActor != null)
            {
                AddAsActorOrAffectable(mapEntityFogActor);
                return;
            }

            // If the map entity no longer has a view, we still need to reveal the fog around it,
            // since none of its existing FogActors and FogAffectables exist anymore.
            if (payload.Action == ClaimMapEntityAction.Raze)
            {
                IMapEntity mapEntity = _adventureFacade.MapEntities.Get(payload.MapEntityId);

                if (mapEntity.TryGetComponent(out IClaimableComponent claimableComponent)
                    && claimableComponent.ViewRadius > 0)
                {
                    HashSet<Vector2Int> visibleTiles = _adventureFacade.Level.PointsInCircle(mapEntity.Position, claimableComponent.ViewRadius)
                                                                        .Select(x => x.ToVector2Int())
                                                                        .ToHashSet();

                    foreach (var affectable in _currentAffectables.Values)
                    {
                        if (visibleTiles.Overlaps(affectable.TilePositions))
                        {
                            affectable.HandleIsVisible();
                        }
                    }
                }
            }
        }

        private void HandleCommanderViewRemoved(int commanderId)
        {
            _actorsToRemove.Add(commanderId);
        }

        public byte GetFog(int x, int y)
        {
            return _fogRenderer.GetFog(x, y);
        }

        public bool IsVisible(Vector2Int position)
        {
            return IsVisible(position.x, position.y);
        }

        public bool IsVisible(int x, int y)
        {
            // Only the value 255 counts as visible. Partial fog returns false.
            return _fogRenderer.GetFog(x, y) == 255;
        }

        private void RefreshFog()
        {
            // An empty exploration array clears the renderer and skips the actor stamping, the
            // texture update and onFogUpdated.
            byte[] fog = _adventureFacade.Level.GetExplorationForTeam(_currentFogTeam);

            if (fog.Length == 0)
            {
                _fogRenderer.Clear();
                return;
            }

            _fogRenderer.SetFog(fog);

            // Update from the actors
            foreach (var actor in _currentActors.Values)
            {
                if (!actor.IsDisposed)
                {
                    // Each live actor stamps a fully visible circle onto the explored base.
                    // ViewRadius is truncated by the int cast, so 3.7 gives a radius of 3.
                    int2 currentCoordinate = _converter.WorldToPoint(actor.CurrentWorldPosition);
                    _fogRenderer.SetFog(currentCoordinate.x, currentCoordinate.y, (int)actor.ViewRadius, 255);
                }
            }

            foreach (var affectable in _currentAffectables.Values)
            {
                SetFogOfWarAffectableStatus(affectable);
            }

            _fogRenderer.Refresh();
            // All three materials share the renderer's texture, so the main view and the lightmap
            // views stay in step.
            _settings.FogMaterial.mainTexture = _fogRenderer.RenderTexture;
            _settings.FogLightmapMaterial.mainTexture = _fogRenderer.RenderTexture;
            _settings.FogPartialMaterial.mainTexture = _fogRenderer.RenderTexture;

            onFogUpdated?.Invoke();
        }

        private void AddAsActorOrAffectable(IFogActor actor)
        {
            // Only actors with a view radius whose team is partnered with the fog team reveal fog.
            // All others, including enemy commanders, are hidden or shown by the fog. A team
            // change reclassifies actors through the full refresh.
            if (actor.ViewRadius > 0 && _adventureFacade.Teams.IsInPartnership(actor.TeamId, _currentFogTeam))
            {
                _actorsToAdd.Add(actor);
            }
            else
            {
                _affectablesToAdd.Add(actor);
            }
        }

        private void SetFogOfWarAffectableStatus(IFogAffectable affectable)
        {
            byte fogOfWarValue = 0;

            // The last non-zero tile value wins unless a 255 stops the loop. For example, tiles
            // [0, 128, 0] give 128 (partial fog), tiles [128, 255, 0] stop at 255 (visible), and
            // all-zero or no tiles give 0 (full fog).
            foreach (var position in affectable.TilePositions)
            {
                byte fow = _fogRenderer.GetFog(position.x, position.y);

                if (fow != 0)
                {
                    fogOfWarValue = fow;
                }

                if (fogOfWarValue == 255)
                {
                    break;
                }
            }

            switch (fogOfWarValue)
            {
                case 0:
                    affectable.HandleIsInFog();
                    break;
                case 255:
                    affectable.HandleIsVisible();
                    break;
                default:
                    affectable.HandleIsInPartialFog();
                    break;
            }

            // Clearing the flag lets Tick skip this affectable until something marks it dirty
            // again.
            affectable.IsDirty = false;
        }
    }
}
