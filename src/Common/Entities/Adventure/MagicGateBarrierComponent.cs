/*
 * Defines the barrier half of a magic gate. The blueprint puts its serialized color into static
 * data and names the server, client and AI component types. The shared runtime component always
 * reports itself as a barrier. It reads its lock state from the entity's location visibility.
 * SetStatus only raises the status callback and changes no state itself. The server and AI
 * variants add no interaction behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class MagicGateBarrierComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField]
        private MagicGateColor _color;

        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new MagicGateBarrierComponentStaticData
            {
                color = _color
            };
        }

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new MagicGateBarrierComponentOverridableData();
        }

        /// <summary>
        /// The entity system creates these types for server, client and AI.
        /// </summary>
        public override Type ServerComponentType => typeof(ServerMagicGateBarrierComponent);
        public override Type ClientComponentType => typeof(ClientMagicGateBarrierComponent);
        public override Type AIComponentType => typeof(AiMagicGateBarrierComponent);
    }

    public class MagicGateBarrierComponentStaticData : IMapEntityComponentStaticData
    {
        public MagicGateColor color;
    }

    [Serializable]
    public class MagicGateBarrierComponentOverridableData : IMapEntityComponentOverridableData
    {
    }

    public abstract class CommonMagicGateBarrierComponent
        : AbstractAdventureMapEntityComponent<MagicGateBarrierComponentOverridableData,
            MagicGateBarrierComponentStaticData, IMagicGateCommonComponent>, IMagicGateCommonComponent
    {
        /// <summary>
        /// Raised by SetStatus; MagicGateBehavior subscribes here to update visuals.
        /// </summary>
        public Action<MagicGateStatus> onStatusChanged { get; set; }

        public MagicGateColor color => StaticData.color;

        public bool isBarrier => true;

        /// <summary>
        /// Only notifies listeners; the lock state itself changes through the location status
        /// command.
        /// </summary>
        public void SetStatus(MagicGateStatus status)
        {
            onStatusChanged?.Invoke(status);
        }

        /// <summary>
        /// The barrier counts as Locked only while its location component is Visible; any other
        /// location status reads as Unlocked.
        /// </summary>
        public MagicGateStatus GetStatus()
        {
            var status = Entity.GetComponent<ILocationComponent>().GetStatus();
            if (status != LocationComponentStatus.Visible)
            {
                return MagicGateStatus.Unlocked;
            }

            return MagicGateStatus.Locked;
        }
    }

    public class ClientMagicGateBarrierComponent
        : CommonMagicGateBarrierComponent, IClientMapEntityComponent
    {
    }

    public class ServerMagicGateBarrierComponent
        : CommonMagicGateBarrierComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }

    public class AiMagicGateBarrierComponent
        : CommonMagicGateBarrierComponent, IAIMapEntityComponent
    {
        /// <summary>
        /// The AI is offered no actions on a barrier.
        /// </summary>
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            return Enumerable.Empty<IAiAction>();
        }
    }
}
