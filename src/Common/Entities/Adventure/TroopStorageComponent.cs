/*
 * Blueprint for a troop-storage map entity component. It names the server, client and AI component
 * types to create for the entity, gives the component priority 3, and supplies per-entity
 * overridable data holding a StoredTroops list.
 */
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class TroopStorageComponent : AbstractMapEntityComponentBlueprint
    {

        /// <summary>
        /// Each call returns new data with its own empty list, so two entities never share one
        /// StoredTroops instance.
        /// </summary>
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new TroopStorageComponentOverridableData
            {
                StoredTroops = new List<int>(),
            };
        }
        
        public override Type ServerComponentType { get { return typeof(ServerTroopStorageComponent); } }
        public override Type ClientComponentType { get { return typeof(ClientTroopStorageComponent); } }
        public override Type AIComponentType { get { return typeof(AITroopStorageComponent); } }
        public override int Priority => 3;
    }

    [Serializable]
    public class TroopStorageComponentOverridableData : IMapEntityComponentOverridableData
    {
        public List<Int32> StoredTroops = new List<Int32>();
    }
}
