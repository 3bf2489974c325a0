/*
 * Blueprint for a commander spawnpoint. It creates the editable per-instance data, seeding the
 * commander from the serialized field, and maps to the server and client component types. All
 * other spawn settings keep the defaults declared on the overridable data class.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Common.Entities.Adventure
{
    // ReSharper disable once IdentifierTypo
    public class CommanderSpawnpointComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField]
        private CommanderReference _commander;
        
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // StartingArmy and AiBehaviors are set to new empty lists, so each placed spawnpoint
            // gets its own lists instead of sharing one.
            return new CommanderSpawnpointComponentOverridableData()
            {
                Commander = _commander,
                StartingArmy = new List<TroopReference>(),
                AiBehaviors = new List<AiBehaviorReference>()
            };
        }

        public override Type ServerComponentType => typeof(ServerCommanderSpawnpointComponent);
        public override Type ClientComponentType => typeof(ClientCommanderSpawnpointComponent);
    }
}
