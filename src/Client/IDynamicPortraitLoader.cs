/*
 * Disposable loader that asynchronously loads commander and plain sprites, an animated troop under
 * a parent, or a map entity portrait of sprite, pivot and scale. Type reports which
 * DynamicPortraitLoaderType kind it is.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using UnityEngine;

namespace SongsOfConquest.Client
{
    public interface IDynamicPortraitLoader : System.IDisposable
    {
        DynamicPortraitLoaderType Type { get; }
        Async<Sprite> LoadCommander();
        Async<UISpriteAnimator> LoadTroop(Transform parent, bool usePointOfInterestPivot = false, TroopReplacementMaterialType type = TroopReplacementMaterialType.Default);
        Async<MapEntityPortrait> LoadMapEntity();
        Async<Sprite> LoadSprite();
    }

    public enum DynamicPortraitLoaderType
    {
        Commander,
        Troop,
        AdventureMapEntity,
        Sprite,
    }

    public struct MapEntityPortrait
    {
        public Sprite sprite;
        public Vector2 pivot;
        public float scale;
    }
}
