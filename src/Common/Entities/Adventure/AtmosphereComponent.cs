/*
 * Places a local atmosphere zone on the adventure map. The blueprint declares no server type, so
 * only the client component is created. That component exposes the level editor's radius, blend
 * distance and condition, along with the entity's world position, through IAtmosphereComponent.
 */
using System;
using Fennelia.AtmosphereNS;
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AtmosphereComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData() => new AtmosphereComponentOverridableData();

        public override Type ServerComponentType => null;
        public override Type ClientComponentType => typeof(ClientAtmosphereComponent);
    }
    
    [Serializable]
    public class AtmosphereComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/AtmosphereComponentOverridableData/Radius")]
        public float Radius = 8;
        
        [LevelEditor("LevelEditor/AtmosphereComponentOverridableData/BlendDistance")]
        public float BlendDistance = 4;
        
        [LevelEditor("LevelEditor/AtmosphereComponentOverridableData/Condition")]
        public AtmosphereCondition Condition = new AtmosphereCondition {time = 1};
    }

    public class ClientAtmosphereComponent : AbstractAdventureMapEntityComponent<AtmosphereComponentOverridableData, EmptyMapEntityComponentStaticData, IAtmosphereComponent>, IClientMapEntityComponent, IAtmosphereComponent
    {
        [Inject] private ICartographyConverter _converter;
        /// <summary>
        /// Converts the entity's grid cell to world space on every read rather than caching it.
        /// </summary>
        public float3 Position => _converter.PointToWorld(Entity.Position.ToInt2());
        public float Radius => OverridableData.Radius;
        public float BlendDistance => OverridableData.BlendDistance;
        /// <summary>
        /// The setter writes through to the overridable data, so a change is stored in the entity's
        /// data, not on the component.
        /// </summary>
        public AtmosphereCondition Condition { get => OverridableData.Condition; set => OverridableData.Condition = value; }
    }
}
