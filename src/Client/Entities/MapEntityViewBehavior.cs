/*
 * Unity component that stands for one map entity in the scene. It exposes the entity's transform,
 * character nodes, state id and view component to view managers and special effects. Collider
 * bounds come from a raycaster component found in the children or added to the object. Those
 * bounds are cached and recomputed only after the object moves, or when a refresh is forced on
 * Awake, Start or a level-up of this entity. Menu and camera anchor children are created on first
 * request and found by tag after that; Recycle unsubscribes and destroys the GameObject.
 */
using System;
using Fennelia.Networking;
using Fennelia.Selection;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.Battle;

namespace SongsOfConquest.Client.Entities {
    public class MapEntityViewBehavior : MonoBehaviour, IMapEntityView, IOutlineable, ISpecialEffectTarget {
        /// <summary>
        /// Both injections are optional. With no entity, the state id reads -1 and the view
        /// component is null; with no adventure facade, no level-up handler is attached.
        /// </summary>
        [InjectOptional] private IMapEntity _mapEntity;
        [InjectOptional] private IClientAdventureFacade _adventureFacade;
        
        private UnityTransform _unityTransform;
        private ICharacterNodes _nodes;

        /// <summary>
        /// Position at the last bounds refresh. It lets later reads skip recomputation while the
        /// object stays put.
        /// </summary>
        private Vector3 _latestColliderBoundsPosition = Vector3.zero;
        private Bounds _colliderBounds;
        
        public Vector3 WorldPosition => WorldTransform.Position;
        public ITransform WorldTransform => _unityTransform;
        public ICharacterNodes CharacterNodes => _nodes;
        public int TargetId => MapEntityStateId;

        public int EffectTeamId { get; set; }

        public MapEntityFogReporter FogReporter { get; set; }
        
        public int MapEntityStateId => _mapEntity != null ? _mapEntity.Id : -1;
        public IViewComponent MapEntityViewComponent => _mapEntity?.GetComponent<IViewComponent>();
        
        /// <summary>
        /// Reading this may first recompute the cached bounds, if the object has moved since the
        /// last refresh.
        /// </summary>
        public Bounds ColliderBounds {
            get {
                RefreshColliderBounds(false);
                return _colliderBounds;
            }
        }
        
        /// <summary>
        /// Zenject calls this after injecting fields, so the facade check sees either the injected
        /// value or null.
        /// </summary>
        [Inject]
        private void Init() {
            if (_adventureFacade != null) {
                _adventureFacade.Commands.OnMapEntityLevelUp += HandleMapEntityLevelUp;
            }
        }

        private void Awake() {
            _unityTransform = GetComponent<UnityTransform>() ?? gameObject.AddComponent<UnityTransform>();
            _nodes = GetComponentInChildren<CharacterNodes>();
            
            RefreshColliderBounds(true);
        }

        private void Start() {
            RefreshColliderBounds(true);
        }

        private void HandleMapEntityLevelUp(int id) {
            if (_mapEntity != null && _mapEntity.Id == id) {
                RefreshColliderBounds(true);
            }
        }

        /// <summary>
        /// Unless forced, bounds are recomputed only when the position differs from the stored one.
        /// If the raycaster reports no bounds, the previous value is kept, which is a default
        /// Bounds until the first successful refresh.
        /// </summary>
        private void RefreshColliderBounds(bool force) {
            if (!force && transform.position == _latestColliderBoundsPosition) {
                return;
            }

            _latestColliderBoundsPosition = transform.position;
            
            var raycaster = gameObject.GetComponentInChildren<IObjectRaycasterBehavior>();
            if (raycaster == null) {
                raycaster = gameObject.AddComponent<ObjectRaycasterBehavior>();
            }
            raycaster.Refresh();

            if (raycaster.ColliderBounds.HasValue) {
                _colliderBounds = raycaster.ColliderBounds.Value;
            }
        }

        /// <summary>
        /// The check on this uses Unity's overloaded equality, so a call on an already destroyed
        /// component does nothing.
        /// </summary>
        public void Recycle() {
            if (this != null && gameObject != null) {
                Destroy();
            }
        }

        /// <summary>
        /// Created once, then found by tag. It sits at the center of the combined sprite bounds,
        /// skipping sprites on the Decals, Lightmap and LightmapGround layers. The bounds start as
        /// a zero-size box at the object's position, so that point is always included; with no
        /// sprites, the node sits exactly at the position.
        /// </summary>
        public Transform MenuNode {
            get {
                var panelNode = transform.FindChildWithTag("PanelNode");
                
                if (!panelNode) {
                    int decalsLayer = LayerMask.NameToLayer("Decals");
                    int lightmapLayer = LayerMask.NameToLayer("Lightmap");
                    int lightmapGroundLayer = LayerMask.NameToLayer("LightmapGround");
                    
                    var bounds = new Bounds(transform.position, Vector3.zero);
                    foreach (var child in gameObject.GetComponentsInChildren<SpriteRenderer>()) {
                        if(child.gameObject.layer != decalsLayer && child.gameObject.layer != lightmapLayer && child.gameObject.layer != lightmapGroundLayer) {
                            bounds.Encapsulate(child.bounds);
                        }
                    }
                    
                    var panel = new GameObject("PanelNode");
                    panel.transform.SetParent(transform);
                    panelNode = panel.transform;
                    panel.tag = "PanelNode";
                    panelNode.position = bounds.center;
                }

                return panelNode;
            }
        }
        
        /// <summary>
        /// Created once at the object's local origin, then found by its tag on later reads.
        /// </summary>
        public Transform CameraNode {
            get {
                var cameraNode = transform.FindChildWithTag("CameraNode");
                if (!cameraNode) {
                    var cameraNodeObject = new GameObject("CameraNode");
                    cameraNodeObject.transform.SetParent(transform);
                    cameraNode = cameraNodeObject.transform;
                    cameraNodeObject.tag = "CameraNode";
                    cameraNode.localPosition = Vector3.zero;
                }

                return cameraNode;
            }
        }

        /// <summary>
        /// Unsubscribes first, so the facade keeps no handler pointing at a destroyed view.
        /// </summary>
        private void Destroy() {
            if (_adventureFacade != null) {
                _adventureFacade.Commands.OnMapEntityLevelUp -= HandleMapEntityLevelUp;
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Explicit implementation, so the interface returns this component's own GameObject.
        /// </summary>
        GameObject IMapEntityView.gameObject => gameObject;
        public Action<Color> OnSetOutline { get; set; }
        public Action OnClearedOutline { get; set; }
        /// <summary>
        /// OnSetOutline runs after the helper applies the outline, and is skipped when unset.
        /// </summary>
        public void SetOutline(Color color) {
            OutlineHelper.SetOutline(transform, color);
            OnSetOutline?.Invoke(color);
        }

        /// <summary>
        /// Returns quietly when the transform reads as null, as it does on a destroyed object.
        /// </summary>
        public void ClearOutline() {
            if (transform == null) {
                return;
            }
            OutlineHelper.ClearOutline(transform);
            OnClearedOutline?.Invoke();
        }
    }
}
