/*
 * Defines a battle map entity component that marks the tiles from which the entity can be
 * interacted with. The blueprint keeps these points relative to the entity and copies them into
 * per-instance overridable data. The blueprint also names the server, client and AI component
 * classes to create. The shared base turns the relative points into map positions by adding the
 * entity's position, and caches the result until the entity moves. The server handlers and AI
 * action list are empty, and the client class adds nothing.
 */
namespace SongsOfConquest.Common.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fennelia.Networking;
    using Fennelia.UtilityAI;
    using SongsOfConquest.Common.Battle;
    using UnityEngine;

    // --------------------------------------------------------------------------------
    /// <summary>
    /// The Blueprint for the battle interactable component.
    /// </summary>
    public class BattleInteractableComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// The interaction points, relative to the entity's position.
        /// </summary>
        public Vector2Int[] LocalInteractionPoints;

        /// <inheritdoc/>
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            // The blueprint's array is assigned, not cloned, so the overridable data refers to the
            // same array instance as the blueprint.
            return new BattleInteractableComponentOverridableData
            {
                LocalInteractionPoints = LocalInteractionPoints
            };
        }

        /// <inheritdoc/>
        public override Type ServerComponentType
        {
            // Each side gets its own subclass of the shared base, so the points logic in
            // CommonBattleInteractableComponent is the same on server, client and AI.
            get { return typeof(ServerBattleInteractableComponent); }
        }

        /// <inheritdoc/>
        public override Type ClientComponentType
        {
            get { return typeof(ClientBattleInteractableComponent); }
        }

        /// <inheritdoc/>
        public override Type AIComponentType
        {
            get { return typeof(AIBattleInteractableComponent); }
        }

        /// <inheritdoc/>
        public override int Priority => 0;
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// This interactable component's overridable data.
    /// </summary>
    [Serializable]
    public class BattleInteractableComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// The interaction points, relative to the entity's position.
        /// </summary>
        public Vector2Int[] LocalInteractionPoints;
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// The common part of the interactable component.
    /// </summary>
    public abstract class CommonBattleInteractableComponent : AbstractMapEntityComponent<BattleInteractableComponentOverridableData, EmptyMapEntityComponentStaticData, IBattleInteractableComponent>, IBattleInteractableComponent
    {
        /// <summary>
        /// Holds the map-space interaction points from the last calculation; null until the first
        /// read of CalculatedInteractionPoints.
        /// </summary>
        private Vector2Int[] _cachedCalculatedPositions;
        /// <summary>
        /// Records the entity position the cache was built for. It starts at zero, so the null
        /// check on the cache is what forces the first build for an entity that sits at the origin.
        /// </summary>
        private Vector2Int _cachedCalculatedPositionOrigin = Vector2Int.zero;

        /// <inheritdoc/>
        public Vector2Int[] LocalInteractionPoints => OverridableData.LocalInteractionPoints;

        /// <inheritdoc/>
        public Vector2Int[] CalculatedInteractionPoints
        {
            get
            {
                // The points are rebuilt only when there is no cache yet or the entity has moved.
                // While the position stays the same, the cached array is reused even if the local
                // points change.
                if (_cachedCalculatedPositions == null || _cachedCalculatedPositionOrigin != Entity.Position)
                {
                    // The points are offset by the entity position. For example, local points
                    // (1,0) and (0,-1) with the entity at (5,3) give (6,3) and (5,2). After a move
                    // to (6,3), the next read gives (7,3) and (6,2).
                    _cachedCalculatedPositions = LocalInteractionPoints.Select(x => Entity.Position + x).ToArray();
                    _cachedCalculatedPositionOrigin = Entity.Position;
                }

                // The cached array itself is returned, so callers that write into it change what
                // later reads return until the entity moves.
                return _cachedCalculatedPositions;
            }
        }
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// The client side implementation of the interactable component.
    /// </summary>
    public class ClientBattleInteractableComponent : CommonBattleInteractableComponent, IClientMapEntityComponent
    {
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// The server side implementation of the interactable component.
    /// </summary>
    public class ServerBattleInteractableComponent : CommonBattleInteractableComponent, IServerMapEntityComponent
    {
        // --------------------------------------------------------------------------------
        /// <inheritdoc cref="IServerMapEntityComponent" />
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        // --------------------------------------------------------------------------------
        /// <inheritdoc cref="IServerMapEntityComponent" />
        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// The ai implementation of the interactable component.
    /// </summary>
    public class AIBattleInteractableComponent : CommonBattleInteractableComponent, IAIMapEntityComponent
    {
        /// <inheritdoc/>
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            // The AI gets no interaction actions from this component: it returns an empty
            // sequence, not null, so callers can enumerate it directly.
            return Enumerable.Empty<IAiAction>();
        }
    }
}
