/*
 * Builds the picking data for one scene object. Refresh gathers the sprite renderers, mesh
 * renderers and sprite animators below it as raycast targets, and sizes a BoxCollider around their
 * bounds so the first physics cast of ObjectRaycaster can find the object. Anything on the decal
 * or lightmap layers, or marked with an ignore component, is left out. SetCollider needs a prior
 * Refresh, ColliderBounds is null until then, and each Refresh ends by raising
 * OnColliderGenerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    public class ObjectRaycasterBehavior : MonoBehaviour, IObjectRaycasterBehavior
    {
        private List<IObjectRaycasterTarget> _targets;
        
        private BoxCollider _collider;

        public Action OnColliderGenerated { get; set; }
        public Bounds? ColliderBounds => _collider ? _collider.bounds : (Bounds?)null;

        public Vector3 WorldPosition => transform.position;
        /// <summary>
        /// Always null, so ObjectRaycaster tests this object through its combined target meshes.
        /// </summary>
        public Collider TargetCollider => null;
        public Transform Transform => transform;

        /// <summary>
        /// Static layer ids, looked up once for all instances; they are -1 until then, and
        /// NameToLayer also returns -1 for an undefined name.
        /// </summary>
        private static int _decalsLayer = -1;
        private static int _lightMapLayer = -1;
        private static int _lightMapGroundLayer = -1;

        private static bool _didRetrieveLayers = false;
        
        public void Refresh()
        {
            Refresh(Vector3.one);
        }
        
        public void SetTargets(List<IObjectRaycasterTarget> newTargets)
        {
            _targets = newTargets;
        }

        public List<IObjectRaycasterTarget> GetTargets()
        {
            return _targets;
        }

        private void OnDestroy()
        {
            _targets = null;
        }

        private void InitializeLayerIds()
        {
            if (!_didRetrieveLayers)
            {
                _decalsLayer = LayerMask.NameToLayer("Decals");
                _lightMapLayer = LayerMask.NameToLayer("Lightmap");
                _lightMapGroundLayer = LayerMask.NameToLayer("LightmapGround");
                _didRetrieveLayers = true;
            }
        }
        
        public void Refresh(Vector3 sizeMod, bool log = false)
        {
            // Must run before GetRenderers, whose layer filter reads these ids.
            InitializeLayerIds();
            
            var newTargets = new List<IObjectRaycasterTarget>();

            // Starts as a zero-size box at the local origin, so the result always encloses the
            // origin.
            var bounds = new Bounds(Vector3.zero, Vector3.zero);

            //Regular sprite renderers
            foreach (var renderer in GetRenderers<SpriteRenderer>())
            {
                if (renderer.sprite == null)
                    continue;

                // The center is converted into this object's local space, which BoxCollider.center
                // uses.
                var boundsMod = new Bounds(transform.InverseTransformPoint(renderer.bounds.center), renderer.bounds.size);

                bounds.Encapsulate(boundsMod);

                // Sprites under an ISpriteAnimator still widen the bounds but are not added as
                // targets here, since the animator is added as its own target below.
                var animatorParents = renderer.GetComponentsInParent<Animation.ISpriteAnimator>();
                if (animatorParents.Length == 0)
                {
                    newTargets.Add(new SpriteRendererObjectRaycasterTarget(renderer));
                }
            }

            foreach (var renderer in GetRenderers<MeshRenderer>())
            {
                var boundsMod = new Bounds(transform.InverseTransformPoint(renderer.bounds.center), renderer.bounds.size);

                bounds.Encapsulate(boundsMod);
                
                newTargets.Add(new MeshRendererObjectRaycasterTarget(renderer));
            }
            
            //Sprite animators
            var spriteAnimators = 
                gameObject
                    .GetComponentsInChildren<Animation.ISpriteAnimator>(true)
                    .Where(x => x.DefaultSpriteTransform != null
                                && x.DefaultSpriteTransform.gameObject.layer != _decalsLayer
                                && x.DefaultSpriteTransform.gameObject.layer != _lightMapLayer
                                && x.DefaultSpriteTransform.gameObject.layer != _lightMapGroundLayer
                                && x.DefaultSpriteTransform.GetComponent<ObjectRaycasterIgnoreBehavior>() == null);

            // Animators are searched including inactive children, and only the layer and ignore
            // marker of their DefaultSpriteTransform are checked.
            newTargets.AddRange(spriteAnimators.Select(animator => new {animator, component = (Component)animator})
                .Select(a => new SpriteAnimatorObjectRaycasterTarget(a.animator)));
            
            //BoxCollider generation

            _collider = gameObject.GetComponent<BoxCollider>();
            //Only create box collider if necessary
            if (_collider == null)
                _collider = gameObject.AddComponent<BoxCollider>();

            // The center rises by a quarter of the height and the height is scaled by 1.5, so with
            // sizeMod.y of 1 the bottom stays put and the box grows upward. For example, bounds
            // centered at y 1.25 with height 2.5 give center 1.875 and height 3.75, still starting
            // from 0.
            _collider.center = new Vector3(bounds.center.x, bounds.center.y + bounds.size.y * 0.25f, bounds.center.z);
            _collider.size = new Vector3(bounds.size.x * sizeMod.x, bounds.size.y * 1.5f * sizeMod.y, bounds.size.z * sizeMod.z);

            // Replaces the previous target list without calling Clear on the old targets.
            SetTargets(newTargets);
            
            if (log)
            {
                Debug.Log($"Found {_targets.Count} target(s) -> {string.Join(", ", _targets.Select(x => x.name).ToArray())}");
            }
            
            OnColliderGenerated?.Invoke();
        }

        public void SetCollider(bool enabled)
        {
            _collider.enabled = enabled;
        }

        private IEnumerable<T> GetRenderers<T>() where T : Renderer
        {
            // Only active children are returned; a renderer is dropped when it or any ancestor
            // carries either ignore marker, or when it is on the decal or lightmap layers.
            return gameObject.GetComponentsInChildren<T>().Where(x => x.gameObject.GetComponent<ObjectRaycasterIgnoreBehavior>() == null
                                                                      && x.gameObject.GetComponent<Fennelia.Selection.SelectableIgnoreBehavior>() == null
                                                                      && x.gameObject.GetComponentInParent<ObjectRaycasterIgnoreBehavior>() == null
                                                                      && x.gameObject.GetComponentInParent<Fennelia.Selection.SelectableIgnoreBehavior>() == null
                                                                      && x.gameObject.layer != _decalsLayer
                                                                      && x.gameObject.layer != _lightMapLayer
                                                                      && x.gameObject.layer != _lightMapGroundLayer);
        }
    }
}
