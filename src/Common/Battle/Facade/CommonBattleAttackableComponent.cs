/*
 * Decides whether a troop may attack a battle map entity, based on the rule in its static data.
 * The shared base answers CanInteract from that rule, comparing the troop's team with the entity's
 * claimed team. The client subclass sends the interaction result before the base interaction runs.
 * The server subclass turns an interaction result into an attack request that names the troop and
 * this entity. The AI subclass returns no interaction actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle.Facade
{
    public abstract class CommonBattleAttackableComponent : AbstractBattleMapEntityComponent<
        BattleAttackableComponentOverridableData,
        BattleAttackableComponentStaticData,
        IBattleAttackableComponent>, IBattleAttackableComponent
    {
        [Inject] private ICommonBattleFacade _battleFacade;
        
        /// <summary>
        /// The answer depends only on the rule and, for the team rules, on the interactor troop and
        /// the entity's claimable component. No other component state is read here.
        /// </summary>
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            // Everyone gives InteractAndStop, while the team checks give InteractAndStop or IgnoreAndStop. A
            // missing troop, or an entity with no claimable component, makes EnemiesOnly and
            // FriendsOnly fail.
            var result = StaticData.WhoCanAttack switch
            {
                BattleAttackableComponent.WhoCanAttack.Everyone =>
                    MapEntityValidationResult.ResultType.InteractAndStop,
                BattleAttackableComponent.WhoCanAttack.EnemiesOnly => _battleFacade.Troops.Get(interactorId) is var enemyInteractor &&
                                                                      Entity.TryGetComponent<
                                                                          IBattleClaimableComponent>(
                                                                          out var enemyComponent) &&
                                                                      enemyComponent.ClaimedTeamId !=
                                                                      enemyInteractor.TeamId
                    ? MapEntityValidationResult.ResultType.InteractAndStop
                    : MapEntityValidationResult.ResultType.IgnoreAndStop,
                BattleAttackableComponent.WhoCanAttack.FriendsOnly => _battleFacade.Troops.Get(interactorId) is var friendInteractor &&
                                                                      Entity.TryGetComponent<
                                                                          IBattleClaimableComponent>(
                                                                          out var friendComponent) &&
                                                                      friendComponent.ClaimedTeamId ==
                                                                      friendInteractor.TeamId
                    ? MapEntityValidationResult.ResultType.InteractAndStop
                    : MapEntityValidationResult.ResultType.IgnoreAndStop,
                _ => throw new ArgumentOutOfRangeException(
                    $"No code to handle case {StaticData.WhoCanAttack} in BattleAttackableComponent. " +
                    $"Grab your nearest programmer!")
            };

            // ComponentType reports the concrete subclass, so client, server and AI instances each
            // identify themselves in the result.
            return new MapEntityValidationResult
            {
                Result = result,
                ComponentType = GetType(),
                LocalizationKey = null
            };
        }
    }

    public class ClientBattleAttackableComponent : CommonBattleAttackableComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            // The result is sent before the base interaction runs.
            SendInteractionResult(interactorId, interactionPoint);
            base.Interact(interactorId, interactionPoint);
        }
        
    }

    public class ServerBattleAttackableComponent : CommonBattleAttackableComponent, IServerMapEntityComponent
    {
        [Inject] private Fennelia.Networking.Commands.IServerCommandProcessor _commandProcessor;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            // The interaction result argument is not inspected; any interaction becomes an attack
            // request from the interactor against this entity.
            _commandProcessor.ProcessServerRequest(new AttackBattleMapEntityCommand.Request(interactorId, Entity.Id));
        }

        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }

    public class AIBattleAttackableComponent : CommonBattleAttackableComponent, IAIMapEntityComponent
    {
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            // Gives the AI no interaction actions for this component.
            return Enumerable.Empty<IAiAction>();
        }
    }
}
