/*
 * Serializable reference to a map entity by name, with a constant NoReference name.
 */
using System;

#nullable enable

namespace SongsOfConquest.Common.Map
{
    [Serializable]
    public struct MapEntityReference
    {
        public const string NoReference = "NoReference";
        public string name;
    }
}
