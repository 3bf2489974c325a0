/*
 * Counts down a per-entity timer and destroys the map entity when it reaches zero. The common
 * component subscribes to the facade's new-round and new-turn events in Initialize and
 * unsubscribes in Dispose. Each handler decrements TimeLeft under rules set by the auto-destruct
 * type and the entity's owner, then calls OnDestruct. OnDestruct does nothing except in the server
 * variant, where it sends a destroy command.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonAutoDestructComponent : AbstractAdventureMapEntityComponent<
        AutoDestructComponentOverridableData,
        AutoDestructComponentStaticData,
        IAutoDestructComponent>, IAutoDestructComponent
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;
        public ushort SpecialEffect => StaticData.SpecialEffect;
        public AutoDestructType Type
        {
            get => OverridableData.Type;
            set => OverridableData.Type = value;
        }

        public int TimeLeft
        {
            get => OverridableData.TimeLeft;
            set => OverridableData.TimeLeft = value;
        }

        /// <summary>
        /// Returns -1 when the entity has no team component, which the handlers read as unowned.
        /// </summary>
        private int GetOwningTeamId()
        {
            if (Entity.TryGetComponent<ITeamComponent>(out var team))
                return team.TeamId;
            return -1;
        }

        public override void Initialize()
        {
            _adventureFacade.Commands.OnNewRound += HandleNewRound;
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
        }

        public override void Dispose()
        {
            _adventureFacade.Commands.OnNewRound -= HandleNewRound;
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
        }

        private void HandleNewRound(OnNewRoundPayload payload)
        {
            // Round-based timers tick only while the entity is unowned. For example, with TimeLeft
            // 3 on an unowned entity, the count reaches 0 at the third new round and destructs;
            // once the entity is owned, the count pauses.
            if (Type != AutoDestructType.NewRound)
                return;

            // An expired timer is skipped, so OnDestruct fires only once per countdown unless
            // TimeLeft is set again.
            if (TimeLeft <= 0 || GetOwningTeamId() >= 0)
                return;

            TimeLeft--;

            if (TimeLeft <= 0)
                OnDestruct();
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            if (Type == AutoDestructType.NewRound)
                return;

            var owningTeam = GetOwningTeamId();

            // PlayerRounds counts only turns in which the owner's team is among the teams taking
            // the new turn. Other types that are not NewRound count every turn.
            if (Type == AutoDestructType.PlayerRounds &&
                payload.NewTurn.Teams.All(x => x.TeamId != owningTeam))
                return;

            // Turn-based timers tick only while the entity is owned, the reverse of the
            // round-based rule.
            if (TimeLeft <= 0 || GetOwningTeamId() < 0)
                return;

            TimeLeft--;

            if (TimeLeft <= 0)
                OnDestruct();
        }

        /// <summary>
        /// Does nothing by default, so only overriding subclasses act when the timer expires.
        /// </summary>
        protected virtual void OnDestruct()
        {
        }
    }

    public class ClientAutoDestructComponent : CommonAutoDestructComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            SendInteractionResult(interactorId, interactionPoint);
            base.Interact(interactorId, interactionPoint);
        }
    }

    public class ServerAutoDestructComponent : CommonAutoDestructComponent, IServerMapEntityComponent
    {
        [Inject] private IServerCommandProcessor _commandProcessor;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        protected override void OnDestruct()
        {
            var request = new DestroyMapEntityCommand.Request(Entity.Id, DestroyReason.None);
            _commandProcessor.ProcessServerRequest(request);
        }
    }
}
