/*
 * Manifest entry for a game action category, holding name, localization and sound keys, an icon
 * and a HUD slot index.
 */
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.GameActions
{
    public interface IGameActionCategoryDefinition : IManifestableObject
    {
        string NameKey { get; }
        Sprite Icon { get; }
        int ActionHUDIndex { get; }
        string SoundKey { get; }
        string LocalizationKey { get; }
    }
}
