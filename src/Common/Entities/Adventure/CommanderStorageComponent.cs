/*
 * Blueprint for a commander storage slot. It creates data that starts empty and maps to server,
 * client and AI component types.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class CommanderStorageComponent : AbstractMapEntityComponentBlueprint
    {
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // -1 marks an empty slot; HasStoredCommander checks for this value.
            return new CommanderStorageComponentOverridableData
            {
                StoredCommanderId = -1
            };
        }

        public override Type ServerComponentType => typeof(ServerCommanderStorageComponent);
        public override Type ClientComponentType => typeof(ClientCommanderStorageComponent);
        public override Type AIComponentType => typeof(AICommanderStorageComponent);
        /// <summary>
        /// Fixed priority value of 3 for this blueprint.
        /// </summary>
        public override int Priority => 3;
    }
}
