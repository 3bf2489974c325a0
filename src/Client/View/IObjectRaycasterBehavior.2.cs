/*
 * A raycastable object holding a list of targets and a collider, with nullable bounds, a world
 * position, a transform, a callback when its collider is generated, and calls to toggle the
 * collider and refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    public interface IObjectRaycasterBehavior
    {
        Action OnColliderGenerated { get; set; }
        Bounds? ColliderBounds { get; }
        Vector3 WorldPosition { get; }
        Collider TargetCollider { get; }
        Transform Transform { get; }
        void SetCollider(bool enabled);
        void Refresh();
        void SetTargets(List<IObjectRaycasterTarget> newTargets);
        List<IObjectRaycasterTarget> GetTargets();
    }
}
