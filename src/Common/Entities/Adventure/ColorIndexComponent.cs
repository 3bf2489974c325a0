/*
 * Attaches a team color to a map entity. The level editor sets it in the overridable data, and the
 * common component exposes it as Color through IColorIndexComponent. The static data is empty, and
 * the server variant implements its interaction and trigger handlers as no-ops, so the component
 * carries data only.
 */
using System;
using Fennelia.Collections;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ColorIndexComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData() => new ColorIndexComponentOverridableData();
        public override IMapEntityComponentStaticData CreateStaticData() => new ColorIndexComponentStaticData();

        public override Type ServerComponentType => typeof(ServerColorIndexComponent);
        public override Type ClientComponentType => typeof(ClientColorIndexComponent);

        public override int Priority => 0;
    }
    
    [Serializable]
    public class ColorIndexComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/ColorIndexComponentOverridableData/Color")]
        public TeamColor Color;
    }

    [Serializable]
    public class ColorIndexComponentStaticData : IMapEntityComponentStaticData
    {
    }

    public abstract class CommonColorIndexComponent : AbstractAdventureMapEntityComponent<ColorIndexComponentOverridableData, ColorIndexComponentStaticData, IColorIndexComponent>, IColorIndexComponent
    {
        /// <summary>
        /// Read from the overridable data on every access, so it always reflects the current
        /// setting.
        /// </summary>
        public TeamColor Color => OverridableData.Color;
    }

    public class ClientColorIndexComponent : CommonColorIndexComponent
    {
    }
    /// <summary>
    /// Both handlers are empty: interacting with or triggering the entity does nothing through this
    /// component.
    /// </summary>
    public class ServerColorIndexComponent : CommonColorIndexComponent, IServerMapEntityComponent
    {
        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }
    }
}
