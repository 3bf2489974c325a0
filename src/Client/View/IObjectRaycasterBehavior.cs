/*
 * Contract for a scene object that ObjectRaycaster can pick: it offers either one target collider
 * or a list of mesh targets to test, and its world position decides the resulting tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    public interface IObjectRaycasterBehavior
    {
        public Vector3 WorldPosition { get; }

        public Collider TargetCollider { get; }
        
        public Bounds? ColliderBounds { get; }
        
        public Transform Transform { get; }

        public Action OnColliderGenerated { get; set; }

        public void Refresh();
        
        public void Refresh(Vector3 sizeMod, bool log = false);

        public void SetCollider(bool enabled);
        
        public void SetTargets(List<IObjectRaycasterTarget> newTargets);

        public List<IObjectRaycasterTarget> GetTargets();
    }
}
