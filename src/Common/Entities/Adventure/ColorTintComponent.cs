/*
 * Holds tint settings for a map entity: a color, a shape, an optional texture, a scale, a rotation
 * and a sort order, all editable in the level editor. The components add no behaviour. The common
 * and client classes declare nothing of their own, and the server handlers are empty, so the data
 * is only carried with the entity.
 */
using System;
using Fennelia.Collections;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ColorTintComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// Shapes are numbered from 1, so a zero value matches no member; the data field therefore
        /// sets One explicitly.
        /// </summary>
        public enum Shape
        {
            One = 1,
            Two = 2,
            Three = 3,
            Four = 4,
        }
        /// <summary>
        /// None is 0, so a zero-initialized texture means no texture.
        /// </summary>
        public enum Texture
        {
            None = 0,
            Canopy = 1,
        }
        public override IMapEntityComponentOverridableData CreateOverridableData() => new ColorTintComponentOverridableData();
        public override IMapEntityComponentStaticData CreateStaticData() => new ColorTintComponentStaticData();

        public override Type ServerComponentType => typeof(ServerColorTintComponent);
        public override Type ClientComponentType => typeof(ClientColorTintComponent);

        public override int Priority => 0;
    }
    
    [Serializable]
    public class ColorTintComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/ColorTintComponentOverridableData/Color")]
        public Vector4 Color = new Vector4(1f, 0.5f, 0.5f, 1f);
        [LevelEditor("LevelEditor/ColorTintComponentOverridableData/Shape")]
        public ColorTintComponent.Shape Shape = ColorTintComponent.Shape.One;
        [LevelEditor("LevelEditor/ColorTintComponentOverridableData/Texture")]
        public ColorTintComponent.Texture Texture = ColorTintComponent.Texture.None;
        [LevelEditor("LevelEditor/ColorTintComponentOverridableData/Scale")]
        public Vector2 Scale = new Vector2(4f, 4f);
        [LevelEditor("LevelEditor/ColorTintComponentOverridableData/Rotation")]
        public float Rotation = 0f;
        [LevelEditor("LevelEditor/ColorTintComponentOverridableData/SortOrder")]
        public int SortOrder = 0;
    }

    [Serializable]
    public class ColorTintComponentStaticData : IMapEntityComponentStaticData
    {
    }

    public abstract class CommonColorTintComponent : AbstractAdventureMapEntityComponent<ColorTintComponentOverridableData, ColorTintComponentStaticData, IColorTintComponent>, IColorTintComponent
    {
    }

    public class ClientColorTintComponent : CommonColorTintComponent, IClientMapEntityComponent
    {
    }
    /// <summary>
    /// Both handlers are empty, so triggers and interactions have no server effect through this
    /// component.
    /// </summary>
    public class ServerColorTintComponent : CommonColorTintComponent, IServerMapEntityComponent
    {
        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }
    }
}
