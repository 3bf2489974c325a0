/*
 * Defines a map entity component that marks a battle troop spawn point with a battle side and a
 * spawn point type. The blueprint copies its Side into static data and creates overridable data
 * that starts at the Default type. The client and server components both read those two values
 * through the shared base class.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class BattleTroopSpawnpointComponent : AbstractMapEntityComponentBlueprint
    {
        public BattleSide Side;

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // New data starts with Type set to TroopSpawnPointType.Default.
            return new BattleTroopSpawnpointComponentOverridableData();
        }

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new BattleTroopSpawnpointComponentStaticData()
            {
                Side = Side,
            };
        }


        /// <summary>
        /// Name the server and client component classes paired with this blueprint.
        /// </summary>
        public override Type ServerComponentType => typeof(ServerBattleTroopSpawnpointComponent);
        public override Type ClientComponentType => typeof(ClientBattleTroopSpawnpointComponent);
    }

    [Serializable]
    public class BattleTroopSpawnpointComponentOverridableData : AbstractMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/BattleTroopSpawnpointComponentOverridableData/Type", false)]
        public TroopSpawnPointType Type = TroopSpawnPointType.Default;
    }

    [Serializable]
    public class BattleTroopSpawnpointComponentStaticData : IMapEntityComponentStaticData
    {
        public BattleSide Side;
    }

    public abstract class CommonBattleTroopSpawnpointComponent : AbstractAdventureMapEntityComponent<BattleTroopSpawnpointComponentOverridableData, BattleTroopSpawnpointComponentStaticData, IBattleTroopSpawnpointComponent>, IBattleTroopSpawnpointComponent
    {
        /// <summary>
        /// Side comes from the static data filled by the blueprint, while Type comes from the
        /// overridable data.
        /// </summary>
        public BattleSide Side => StaticData.Side;
        
        public TroopSpawnPointType Type => OverridableData.Type;
    }

    public class ClientBattleTroopSpawnpointComponent : CommonBattleTroopSpawnpointComponent, IClientMapEntityComponent
    {
    }

    public class ServerBattleTroopSpawnpointComponent : CommonBattleTroopSpawnpointComponent, IServerMapEntityComponent
    {
        /// <summary>
        /// Both handlers do nothing, so a spawn point sends no response to interactions or
        /// triggers.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
