/*
 * Interaction action that also carries a teleport target tile. The five-argument Reinitialize runs
 * the inherited four-argument setup and then stores the target. Execution and the validity checks
 * are inherited unchanged, and Reset puts the target back to Vector2Int.zero.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    using System;
    using Zenject;
    using Entities;
    using Gamestate;
    using Fennelia.Utilities; //  For Async type

    using UnityEngine;

    public class CommanderTeleportAction : CommanderInteractAction, IReinitializable<ICommanderState, IMapEntity, IMapEntityResult, Type, Vector2Int>
    {
        public Vector2Int TargetPosition { get; set; }

        public override int InitialPoolCount => 8;

        public void Reinitialize(ICommanderState commander, IMapEntity entityToInteract, IMapEntityResult result, Type componentType, Vector2Int teleportTargetPosition)
        {
            Reinitialize(commander, entityToInteract, result, componentType);
            TargetPosition = teleportTargetPosition;
        }

        public override void Reset()
        {
            base.Reset();
            TargetPosition = Vector2Int.zero;
        }
    }
}
