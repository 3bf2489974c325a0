/*
 * Links one map entity to the fog system, reporting its team, position, tiles, bounds and view
 * radius, and reacting to fog and frustum changes. Its view is created through the supplied
 * factory the first time it must be shown, and full fog hides the view rather than destroying it.
 * When an entity flagged for destruction becomes visible, its view is removed through the destroy
 * callback instead. Ambient sound follows the view: one event controller plays at a child object
 * of the view, stops when fog or culling hides it, and switches to a "Broken" variant when the
 * broken state changes. IsDirty lets the fog system notice changes in view radius.
 */
using System.Collections.Generic;

using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Utilities;

using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;

using UnityEngine;

namespace SongsOfConquest.Client.Entities
{
    public class MapEntityFogActor : IFogActor, IFogAffectable
    {
        private IClientAdventureFacade _adventureFacade;
        private readonly ICartographyConverter _converter;
        private ISoundManager _soundManager;
        /// <summary>
        /// Factory that returns a view for the entity. GetOrCreateView calls it only while _view is
        /// null.
        /// </summary>
        private System.Func<IMapEntity, IMapEntityView> _getOrCreateViewFunc;
        /// <summary>
        /// Used instead of showing the view when an entity flagged for destruction becomes visible.
        /// </summary>
        private System.Action<IMapEntity> _destroyViewFunc;

        private IMapEntityView _view;
        private string _ambienceSoundKey;
        /// <summary>
        /// Child of the view's transform that positions the ambient sound. It is created on first
        /// use and reused for later events.
        /// </summary>
        private GameObject _ambientSoundGameObject;
        /// <summary>
        /// Controller of the playing ambience event. Null means nothing is playing, and
        /// StartAmbienceSound only posts a new event in that state.
        /// </summary>
        private IEventController _ambienceEventController;

        public bool IsFlaggedForDestruction { get; set; }
        public bool IsDisposed { get; private set; }

        public IMapEntity Entity { get; private set; }

        private SongsOfConquest.Common.Entities.IViewComponent _viewComponent;

        /// <summary>
        /// Last radius read by UpdateAndCheckDirty. It starts at 0, so an entity with a radius
        /// above 0 is dirty straight after construction.
        /// </summary>
        private int _currentViewRadius;
        private bool _isDirty;

        private IIsChildComponent _isChildComponent;
        private IClaimableComponent _claimableComponent;

        /// <summary>
        /// Fallback bounds used while no view exists. Their size comes from the blocking tiles, and
        /// the getter recentres them on the entity's current position on every read.
        /// </summary>
        private Bounds _noViewBounds;
        private Bounds NoViewBounds
        {
            get
            {
                _noViewBounds.center = CurrentWorldPosition;
                return _noViewBounds;
            }
        }

        private LevelComponentOverridableData _levelComponentData;

        private ILocationComponent _locationComponent;

        private IIsBrokenComponent _isBrokenComponent;

        public MapEntityFogActor(IMapEntity entity, IClientAdventureFacade adventureFacade, ICartographyConverter converter,
            ISoundManager soundManager, System.Func<IMapEntity, IMapEntityView> getOrCreateViewFunc, System.Action<IMapEntity> destroyViewFunc)
        {
            Entity = entity;
            _adventureFacade = adventureFacade;
            _converter = converter;
            _soundManager = soundManager;
            _getOrCreateViewFunc = getOrCreateViewFunc;
            _destroyViewFunc = destroyViewFunc;

            _viewComponent = entity.GetComponent<IViewComponent>();
            _ambienceSoundKey = _viewComponent.AmbienceSoundKey;
            // The child component takes precedence. An entity with both components keeps only the
            // child one, so GetViewRadius reads its radius alone.
            if (Entity.TryGetComponent<IIsChildComponent>(out var isChild))
            {
                _isChildComponent = isChild;
            }
            else if (Entity.TryGetComponent<IClaimableComponent>(out var claimable))
            {
                _claimableComponent = claimable;
            }

            // Starts as a 1-unit box at the entity and grows to enclose a 1-unit box around each
            // blocking point. For example, points two tiles apart give bounds spanning both boxes.
            _noViewBounds = new Bounds(CurrentWorldPosition, Vector3.one);
            if (Entity.TryGetComponent<ILocationComponent>(out var locationComponent))
            {
                foreach (var point in locationComponent.CalculatedBlockingPoints)
                {
                    _noViewBounds.Encapsulate(new Bounds(_converter.PointToWorld(point.ToInt2()), Vector3.one));
                }
                _locationComponent = locationComponent;
            }

            if (Entity.TryGetComponent<IIsBrokenComponent>(out _isBrokenComponent))
            {
                _isBrokenComponent.OnChanged += HandleIsBrokenChanged;
            }

            UpdateAndCheckDirty();

            // Entities whose category is not hidden by fog are made visible at once, which tries
            // to create their view.
            if (!entity.Category.IsHiddenByFog())
            {
                HandleIsVisible();
            }
        }

        /// <summary>
        /// Restarts ambience with either the "_Broken" key or the plain key. StartAmbienceSound
        /// needs a view, so nothing plays if no view exists yet.
        /// </summary>
        private void HandleIsBrokenChanged()
        {
            if (_isBrokenComponent.IsBroken)
            {
                StopAmbienceSound();
                StartAmbienceSound("Broken");
            }
            else
            {
                StopAmbienceSound();
                StartAmbienceSound("");
            }
        }

        /// <summary>
        /// Releases the ambience controller without calling Stop, detaches the broken handler, and
        /// clears the references the actor holds.
        /// </summary>
        public void Dispose()
        {
            _ambienceEventController?.MarkAsDisposed();
            _ambienceEventController = null;

            if (_isBrokenComponent != null)
            {
                _isBrokenComponent.OnChanged -= HandleIsBrokenChanged;
            }

            _getOrCreateViewFunc = null;
            _destroyViewFunc = null;
            Entity = null;
            _adventureFacade = null;
            _view = null;
            _claimableComponent = null;
            _isChildComponent = null;
            IsDisposed = true;
        }

        public int Id => Entity.Id;

        private int _ownedTeamBeforeDestruction = -1;
        /// <summary>
        /// Once the entity is flagged for destruction, the last team read is returned instead of
        /// querying the facade. If the team was never read, this is -1.
        /// </summary>
        public int TeamId
        {
            get
            {
                if (IsFlaggedForDestruction)
                {
                    return _ownedTeamBeforeDestruction;
                }

                _ownedTeamBeforeDestruction = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
                return _ownedTeamBeforeDestruction;
            }
        }

        public float ViewRadius => _currentViewRadius;

        public bool IsActive => true;

        public bool IsVisibleOnMinimap => Entity?.IsVisibleOnMinimap ?? false;

        public Vector3 CurrentWorldPosition
        {
            get
            {
                return _converter.PointToWorld(Entity.Position.ToInt2());
            }
        }

        public IEnumerable<Vector2Int> TilePositions
        {
            get
            {
                var points = _locationComponent?.CalculatedBlockingPoints;
                // Entities without blocking points report only their position, or the zero tile
                // once the entity has been cleared.
                if (points == null || points.Length == 0)
                {
                    return new List<Vector2Int> { Entity?.Position ?? Vector2Int.zero };
                }

                return points;
            }
        }

        public bool HasView => _view != null;

        /// <summary>
        /// Uses the view's collider once a view exists, and the tile-derived fallback otherwise.
        /// </summary>
        public Bounds ColliderBounds => HasView ? _view.ColliderBounds : NoViewBounds;

        /// <summary>
        /// Reading recomputes the view radius and can set the flag to true. Only the setter clears
        /// it.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                UpdateAndCheckDirty();
                return _isDirty;
            }
            set { _isDirty = value; }
        }

        private FogAffectableStatus _fogState = FogAffectableStatus.FullFog;
        public FogAffectableStatus Status => _fogState;

        public void HandleIsInFog()
        {
            // Only full fog hides the view and stops ambience, while partial fog just reports.
            // HideView leaves views of categories not hidden by fog active.
            if (_fogState != FogAffectableStatus.FullFog)
            {
                HideView();
                StopAmbienceSound();
                _fogState = FogAffectableStatus.FullFog;
                _view?.FogReporter.ReportFogStatus(_fogState);
            }
        }

        public void HandleIsInPartialFog()
        {
            if (_fogState != FogAffectableStatus.Partial && IsDisposed == false)
            {
                _fogState = FogAffectableStatus.Partial;
                _view?.FogReporter.ReportFogStatus(_fogState);
            }
        }

        public void HandleIsVisible()
        {
            if (_fogState == FogAffectableStatus.Visible || IsDisposed)
            {
                return;
            }

            // A flagged entity is marked disposed and its view destroyed as soon as it is
            // revealed, so later visible and partial fog calls return early.
            if (IsFlaggedForDestruction)
            {
                IsDisposed = true;
                _destroyViewFunc(Entity);
                return;
            }

            // Ambience is not started here. HandleIsInFrustum starts it.
            ShowView();
            _fogState = FogAffectableStatus.Visible;
            _view?.FogReporter.ReportFogStatus(_fogState);
        }

        public void HandleIsInFrustum(bool isWithinFrustum)
        {
            // Entities with culling disabled ignore frustum changes completely, including the
            // ambience start and stop below.
            if (_viewComponent.CullingType == ViewComponent.CullingType.Disabled)
            {
                return;
            }

            if (isWithinFrustum)
            {
                switch (_fogState)
                {
                    case FogAffectableStatus.Visible:
                        ShowView();
                        StartAmbienceSound();
                        break;
                    // In partial fog an existing view is shown but no new one is created. Ambience
                    // starts only if a view already exists.
                    case FogAffectableStatus.Partial:
                        if (_view != null)
                        {
                            ShowView();
                        }
                        StartAmbienceSound();
                        break;
                }
            }
            else
            {
                // Leaving the frustum hides the view only for categories hidden by fog, but stops
                // ambience for every entity.
                HideView();
                StopAmbienceSound();
            }
        }

        private void ShowView()
        {
            GetOrCreateView();

            if (_view != null && _view.WorldTransform.Active == false)
            {
                _view.WorldTransform.Active = true;
            }
        }

        private void HideView()
        {
            if (_view != null && Entity.Category.IsHiddenByFog())
            {
                _view.WorldTransform.Active = false;
            }
        }

        private void GetOrCreateView()
        {
            if (_view == null && Entity.IsVisibleInGame)
            {
                _view = _getOrCreateViewFunc(Entity);
                // A new view starts inactive, and ShowView activates it right after. Setting
                // IsDirty makes the next read report true.
                _view.WorldTransform.Active = false;
                IsDirty = true;
            }
        }

        #region Sound

        private void StartAmbienceSound(string suffix = "")
        {
            // Posting only when nothing is playing prevents overlapping ambience events, so
            // callers must stop the current one before switching variants.
            if (_ambienceEventController == null && _view != null)
            {
                _ambienceEventController = PostAmbientSoundEvent(suffix);
            }
        }

        private void StopAmbienceSound()
        {
            if (_ambienceEventController != null)
            {
                _ambienceEventController.Stop();
                _ambienceEventController = null;
            }
        }

        private IEventController PostAmbientSoundEvent(string suffix)
        {
            // Entities without an ambience key never post. The controller stays null, so later
            // starts try again.
            if (string.IsNullOrEmpty(_ambienceSoundKey))
            {
                return null;
            }

            // For example, key K with the suffix "Broken" posts "K_Broken", and an empty suffix
            // posts K.
            return _soundManager.PostEvent(
                string.IsNullOrEmpty(suffix) ? _ambienceSoundKey : $"{_ambienceSoundKey}_{suffix}",
                GetAmbientSoundGO());
        }

        private GameObject GetAmbientSoundGO()
        {
            if (_ambientSoundGameObject == null)
            {
                _ambientSoundGameObject = new GameObject($"AmbientSoundPosition (EntityId: {Entity.Id})");
                _ambientSoundGameObject.transform.parent = _view.WorldTransform.MonoTransform;
            }

            // Scale, rotation and position are reset on every post, so the sound object matches
            // the view's current layout.
            _ambientSoundGameObject.transform.localScale = Vector3.one;
            _ambientSoundGameObject.transform.localRotation = Quaternion.identity;

            // Attempt to center it on the root/main collider
            var rootCollider = _view.WorldTransform.MonoTransform.GetComponentInChildren<BoxCollider>(true);
            if (rootCollider != null)
            {
                var center = rootCollider.center;
                // Horizontal position comes from the collider's center, while the height copies
                // the view transform's own local y.
                _ambientSoundGameObject.transform.localPosition = new Vector3(center.x,
                    _view.WorldTransform.MonoTransform.localPosition.y, center.z);
            }
            else
            {
                _ambientSoundGameObject.transform.localPosition = Vector3.zero;
            }

            return _ambientSoundGameObject;
        }

        #endregion Sound

        #region View Radius

        private void UpdateAndCheckDirty()
        {
            // After Dispose the entity is null, so the actor stops reporting as dirty.
            if (Entity == null)
            {
                _isDirty = false;
                return;
            }

            var newRadius = GetViewRadius();
            if (_currentViewRadius != newRadius)
            {
                _currentViewRadius = newRadius;
                _isDirty = true;
            }
        }

        /// <summary>
        /// The radius comes from the child component, else from the claimable component, else it is
        /// 0.
        /// </summary>
        private int GetViewRadius()
        {
            if (_isChildComponent != null)
            {
                return _isChildComponent.ViewRadius;
            }

            if (_claimableComponent != null)
            {
                return _claimableComponent.ViewRadius;
            }

            return 0;
        }

        #endregion View Radius
    }
}
