/*
 * Blueprint for the key half of a magic gate. It stores color in the barrier's static data type
 * and creates MagicGateKeyComponentOverridableData, the data MagicGateBehavior reads status from
 * in the editor. It also names the server, client and AI key component types.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class MagicGateKeyComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField]
        private MagicGateColor _color;

        /// <summary>
        /// Overrides the blueprint priority with 1.
        /// </summary>
        public override int Priority => 1;

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            // Uses the barrier's static data type, so keys and barriers carry their color in the
            // same shape.
            return new MagicGateBarrierComponentStaticData
            {
                color = _color
            };
        }

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new MagicGateKeyComponentOverridableData();
        }

        public override Type ServerComponentType => typeof(ServerMagicGateKeyComponent);
        public override Type ClientComponentType => typeof(ClientMagicGateKeyComponent);
        public override Type AIComponentType => typeof(AiMagicGateKeyComponent);
    }
}
