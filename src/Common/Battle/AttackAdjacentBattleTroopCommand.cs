/*
 * Battle command that makes a melee troop attack one randomly chosen troop it can reach from where
 * it stands, plus the shared base builder for battle responses. The validator requires a melee
 * attacker with at least one target from GetPossibleTargets. The builder draws one of those
 * targets and adds an AttackBattleTroopCommand request with the BlindFury trigger instead of a
 * response. AbstractBattleCommandResponseBuilder routes responses to the fighting clients,
 * choosing between simulating them and executing then forwarding them.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class AttackAdjacentBattleTroopCommand : ICommandContainer
    {
        /// <summary>
        /// A target is any other troop that is alive, lacks the Invulnerable restriction and can be
        /// hit in melee from the attacker's current position; team is not checked, so troops on
        /// either side qualify.
        /// </summary>
        public static IEnumerable<IBattleTroopState> GetPossibleTargets(IBattleTroopState spellTarget, ICommonBattleFacade facade)
        {
            return facade.Troops.All.Where(t => t.Id != spellTarget.Id &&
            t.GetIsAlive() &&
            !t.Restrictions.Contains(BattleTroopRestriction.Invulnerable) &&
            facade.Level.CanMeleeFromCurrentPosition(spellTarget, t.Position));
        }

        public class Request : ICommandRequest
        {
            public int AttackerTroopId;
            public BacteriaTypes? BacteriaTriggeringAttack;
            public Request(int attackerTroopId, BacteriaTypes? bacteriaTriggeringAttack = null)
            {
                AttackerTroopId = attackerTroopId;
                BacteriaTriggeringAttack = bacteriaTriggeringAttack;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // A client-sent request passes only when that client belongs to the team whose Id
                // is Teams.Current; server-created requests skip this check.
                if (!info.isServerCreatedRequest && !_battleFacade.Teams.GetContainsClient(_battleFacade.Teams.Current.Id, clientID))
                {
                    return Fail();
                }

                var attacker = _battleFacade.Troops.Get(request.AttackerTroopId);

                // Troops without a melee attack fail, since targets are found by melee reach only.
                if (!attacker.GetIsMelee())
                {
                    return Fail();
                }

                // At least one target must exist; GetRandomAdjacentTroop depends on that, as an
                // empty list would leave no valid index.
                if (!GetPossibleTargets(attacker, _battleFacade).Any())
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                var attacker = _battleFacade.Troops.Get(request.AttackerTroopId);

                var target = GetRandomAdjacentTroop(attacker);

                // Adds a further request rather than a response, so damage is resolved by
                // AttackBattleTroopCommand, tagged with the BlindFury trigger.
                base.Add(new AttackBattleTroopCommand.Request(attacker.Id, target.Id, AttackTrigger.BlindFury));
            }

            private IBattleTroopState GetRandomAdjacentTroop(IBattleTroopState attacker)
            {
                var adjacentTroops = GetPossibleTargets(attacker, _battleFacade).ToList();

                // The int overload excludes its upper bound: with three targets the index is 0, 1
                // or 2.
                var randomIndex = UnityEngine.Random.Range(0, adjacentTroops.Count);
                return adjacentTroops[randomIndex];
            }
        }
    }

    /// <summary>
    /// Base for battle command builders: Build forwards straight to BuildResponse, and the helpers
    /// below pick which clients get a response and how it is processed.
    /// </summary>
    public abstract class AbstractBattleCommandResponseBuilder<T> : AbstractCommandResponseBuilder<T> where T : ICommandRequest
    {
        [Inject]
        private Server.Battle.IServerBattleFacade _battleFacade;

        protected override void Build(T request, int clientID)
        {
            BuildResponse(request, clientID);
        }

        protected abstract void BuildResponse(T request, int clientID);

        protected void AddBattleResponse(ICommandResponse response, bool requireActiveBattleState = true, bool requireSyncedClients = true)
        {
            // Starts from every fighting client; when requireSyncedClients is set, only those in
            // SyncedClients are kept, and an empty list skips the filter.
            var clients = _battleFacade.Teams.GetAllFightingClients();

            if (clients.Length > 0 && requireSyncedClients)
            {
                clients = clients.Where(x => _battleFacade.SyncedClients.Contains(x)).ToArray();
            }

            // Quick battles, inactive battles (unless allowed) and battles with no clients run on
            // the server and forward the result to those clients only.
            if ((_battleFacade.IsBattleActive || !requireActiveBattleState) && !_battleFacade.IsQuickBattle && clients.Length > 0)
            {
                // Example: an active, non-quick battle with two synced clients has those two
                // simulate the response; if filtering removed both, the list is empty and the else
                // branch executes it with no one to forward to.
                base.Add(response, ResponseProcessType.Simulate, clients);
            }
            else
            {
                base.Add(response, ResponseProcessType.ExecuteAndForwardToClients, clients);
            }
        }

        /// <summary>
        /// Forwards to the single given client only, with no battle-state or sync checks.
        /// </summary>
        public void Add(ICommandResponse response, int clientId)
        {
            base.Add(response, ResponseProcessType.ForwardToClients, clientId);
        }

        public void AddAttackerBattleResponse(ICommandResponse response)
        {
            // When no attacking client exists the response is not added at all; the defending
            // variant below behaves the same way.
            if (_battleFacade.Teams.TryGetAttackingClient(out var clientId))
            {
                base.Add(response, ResponseProcessType.ForwardToClients, clientId);
            }
        }

        public void AddDefendingBattleResponse(ICommandResponse response)
        {
            if (_battleFacade.Teams.TryGetDefendingClient(out var clientId))
            {
                base.Add(response, ResponseProcessType.ForwardToClients, clientId);
            }
        }
    }

}
