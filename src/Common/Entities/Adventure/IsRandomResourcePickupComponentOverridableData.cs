/*
 * Editor weights for picking one of six resource pickups. Both Create and
 * ServerIsRandomResourcePickupComponent.Initialize call GetRandomFormat. It hashes the position
 * and instance seed into a key and picks a weighted option. Create adds the state straight to the
 * facade, whereas the server component sends it as a command response.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class IsRandomResourcePickupComponentOverridableData : IGhostComponentOverridableData
    {
        /// <summary>
        /// Each weight is edited on a 0–1 slider. Gold, Wood and Stone default to 0, while the
        /// three rarer resources default to 1.
        /// </summary>
        [LevelEditor("Common/Resource/Gold", false)]
        [MinMaxSliderFloat(0, 1)]
        public float Gold;

        [LevelEditor("Common/Resource/Wood", false)]
        [MinMaxSliderFloat(0, 1)]
        public float Wood;

        [LevelEditor("Common/Resource/Stone", false)]
        [MinMaxSliderFloat(0, 1)]
        public float Stone;

        [LevelEditor("Common/Resource/AncientAmber", false)]
        [MinMaxSliderFloat(0, 1)]
        public float AncientAmber = 1;

        [LevelEditor("Common/Resource/CelestialOre", false)]
        [MinMaxSliderFloat(0, 1)]
        public float CelestialOre = 1;

        [LevelEditor("Common/Resource/Glimmerweave", false)]
        [MinMaxSliderFloat(0, 1)]
        public float Glimmerweave = 1;

        public void Create(IContext serverContext, Vector2Int position, MapEntityFormat mapEntityFormat)
        {
            var facade = serverContext.GetInstance<IServerAdventureFacade>();
            var format = GetRandomFormat(position, facade.InstanceRandomSeed);
            var resource = facade.MapEntities.CreateState(format);
            facade.MapEntities.AddState(resource);
        }
        /// <summary>
        /// The option order matches the weight fields. Each weight is read fresh on every call.
        /// </summary>
        public MapEntityFormat GetRandomFormat(Vector2Int position, int instanceSeed)
        {
            RandomElement[] options =
            {
                new RandomElement(AdventureMapEntities.Gold, Gold),
                new RandomElement(AdventureMapEntities.Wood, Wood),
                new RandomElement(AdventureMapEntities.Stone, Stone),
                new RandomElement(AdventureMapEntities.AncientAmber, AncientAmber),
                new RandomElement(AdventureMapEntities.CelestialOre, CelestialOre),
                new RandomElement(AdventureMapEntities.Glimmerweave, Glimmerweave),
            };

            // The key depends only on position and seed. For example, position (3, 2) with seed 10
            // gives 3 + 512 + 10 = 525, so repeated calls agree.
            int key = position.x + position.y * 256 + instanceSeed;
            var choice = options.RandomElementByWeight(x => x.weight, key);

            // Coordinates are stored as bytes, so only values 0–255 keep their value; 300 would
            // become 44.
            return new MapEntityFormat((byte)position.x, (byte)position.y, (ushort)choice.entity);
        }

        public bool DestroyInstantly => true;

        /// <summary>
        /// Pairs an entity type with its weight for the weighted pick.
        /// </summary>
        private struct RandomElement
        {
            public AdventureMapEntities entity;
            public float weight;

            public RandomElement(AdventureMapEntities entity, float weight)
            {
                this.entity = entity;
                this.weight = weight;
            }
        }
    }
}
