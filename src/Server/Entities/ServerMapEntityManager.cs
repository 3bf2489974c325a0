/*
 * Creates and registers map entities on the server from their blueprints. Add builds both a server
 * entity and an AI entity from one state, registering and initializing each in turn. CreateState
 * turns a map format entry into a new state: it takes the blueprint's component data, writes the
 * format's overrides into it, assigns a freshly generated id and the format's position, and adds
 * one bacteria reference per blueprint bacteria definition.
 */
using System.Collections.Generic;
using Zenject;
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using Fennelia.MapGenerator;
using Fennelia.Cartography;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Server.Entities
{
    public class ServerMapEntityManager : AbstractMapEntityManager, IServerMapEntityManager
    {
        private IObjectSerializer _objectSerializer;

        public ServerMapEntityManager(IMapEntityManifest manifest, DiContainer container, IObjectSerializer objectSerializer) : base(manifest, container)
        {
            _objectSerializer = objectSerializer;
        }


        public override void Add(IMapEntityState state)
        {
            IMapEntity serverEntity = Manifest.GetBlueprint(state.BlueprintId).CreateServerEntity(state, Container);
            AddEntity(state, serverEntity);
            InitializeEntity(serverEntity);

            IAIMapEntity aiEntity = Manifest.GetBlueprint(state.BlueprintId).CreateAIEntity(state, Container);
            AddAIEntity(state, aiEntity);
            InitializeEntity(aiEntity);
        }

        public IMapEntityState CreateState(MapEntityFormat mapEntityFormat, IUniqueIdProvider idProvider, int bacteriaScalingLevel)
        {
            var blueprint = Manifest.GetBlueprint(mapEntityFormat.Id);

            var componentDataArray = blueprint.CreateData();

            // Format values are written into the data from CreateData before that data is handed
            // to the state.
            PopulateOverriddenData(componentDataArray, mapEntityFormat, _objectSerializer);

            var state = new MapEntityState(mapEntityFormat.Name,
                idProvider.GenerateUniqueId(),
                mapEntityFormat.Id,
                componentDataArray,
                blueprint.IsVisibleInGame,
                blueprint.Category,
                blueprint.EditorCategory)
            {
                Position = new UnityEngine.Vector2Int((int)mapEntityFormat.X, (int)mapEntityFormat.Y)
            };

            foreach (var bacteriaDef in blueprint.BacteriaDefinitions)
            {
                // A scaling level of -1 means the new state's own level is used, and any other
                // value is used as given. For example, -1 with a state level of 4 gives scaling
                // level 4, while 7 gives 7 whatever the state level is.
                var entityLevel = (bacteriaScalingLevel == -1) ? state.Level : bacteriaScalingLevel;
                // Each bacteria reference takes a further id from the same provider that supplied
                // the state's id.
                state.Bacterias.Add(new BacteriaReference(idProvider.GenerateUniqueId(), 
                    bacteriaDef.BacteriaType, 
                    new BacteriaDuration(bacteriaDef.DurationType, bacteriaDef.DurationLength), 
                    new BacteriaCasterInformation { ScalingLevel = entityLevel },
                    -1,
                    SongsOfConquest.Common.Spells.SpellTargetType.Empty));
            }

            return state;
        }

        /// <summary>
        /// Passes each component's data to the format, which fills in whatever values it overrides
        /// for that component.
        /// </summary>
        private static void PopulateOverriddenData(IEnumerable<IMapEntityComponentOverridableData> mapEntityComponentDataArray, MapEntityFormat mapEntityFormat, IObjectSerializer objectSerializer)
        {
            foreach (var componentData in mapEntityComponentDataArray)
            {
                mapEntityFormat.PopulateOverridableData(objectSerializer, componentData);
            }
        }

    }
}
