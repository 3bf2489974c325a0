/*
 * Acts as a map-entity container node that reshapes every child particle system into a rectangle
 * fitted to the collider bounds of the root's object raycaster. It applies the shape at once if
 * bounds already exist, and again each time the raycaster reports a new collider. The event
 * handler is removed on destroy.
 */
using SongsOfConquest.Client.View;
using SongsOfConquest.Common.Entities;
using UnityEngine;

public class MapEntityParticleContainerNode : MonoBehaviour, IMapEntityContainerNode
{
    IObjectRaycasterBehavior _objectRaycaster;
    
    public void Initialize(GameObject root, IMapEntity entity)
    {
        _objectRaycaster = root.GetComponentInChildren<IObjectRaycasterBehavior>();
        // With no raycaster, the particle shapes are left as they are.
        if (_objectRaycaster != null)
        {
            _objectRaycaster.OnColliderGenerated += HandleColliderGenerated;
            if (_objectRaycaster.ColliderBounds.HasValue)
            {
                // The bounds may have been generated before this node was initialized, and the
                // event alone would miss them.
                HandleColliderGenerated();
            }
        }
    }
    
    void HandleColliderGenerated()
    {
        var bounds = _objectRaycaster.ColliderBounds.Value;

        void Apply(ParticleSystem system)
        {
            var shape = system.shape;
            shape.shapeType = ParticleSystemShapeType.Rectangle;
            shape.position = new Vector3(bounds.extents.x, bounds.extents.y, -0.01f);
            // The shape is scaled to 70% of the bounds. For example, a size of (2,1,0) becomes
            // (1.4,0.7,0).
            shape.scale = bounds.size * 0.7f;
        }

        foreach (var system in GetComponentsInChildren<ParticleSystem>())
        {
            Apply(system);
        }
    }

    void OnDestroy()
    {
        if (_objectRaycaster != null)
        {
            _objectRaycaster.OnColliderGenerated -= HandleColliderGenerated;
        }
        _objectRaycaster = null;
    }
}
