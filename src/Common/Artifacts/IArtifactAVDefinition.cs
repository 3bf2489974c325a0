/*
 * Holds the presentation side of an artifact definition: text keys, a Sprite icon, a Unity prefab
 * and whether it can be dropped.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Artifacts
{
    public interface IArtifactAVDefinition
    {
        string NameKey { get; }
        string DescriptionKey { get; }

        Sprite Icon { get; }
        GameObject ArtifactPrefab { get; }

        bool CanDrop { get; }
    }
}
