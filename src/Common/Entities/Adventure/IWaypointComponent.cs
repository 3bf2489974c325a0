/*
 * Waypoint component identified by a string, and a serializable reference whose NONE marker
 * differs from the null name of a default value.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IWaypointComponent : IMapEntityComponent
    {
        string Identifier { get; }
    }
    
    [Serializable]
    public struct WaypointReference
    {
        public const string NONE = "NoWaypoint";
        public string name;
    }
}
