/*
 * Validates one troop's attack on another troop and expands it into an ordered sequence of
 * requests. The validator accepts Blind Fury attacks from the server with no further checks. Any
 * other attack needs an active battle, the current team's client, the current troop as attacker
 * and a reachable defender whose damage type the attacker may use. The response queues
 * retaliations from the defender and from melee splash targets before and after the attack itself.
 * For player-started or follow-up attacks it then adds a follow-up attack with the TroopAttacks
 * trigger and an automatic turn end.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Entities;
using Fennelia.Networking;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class AttackBattleTroopCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int AttackerTroopId;
            public int DefenderTroopId;
            /// <summary>
            /// Defaults to Player; BlindFury and TroopAttacks change both what validation checks
            /// and what the response builder queues.
            /// </summary>
            public AttackTrigger AttackTrigger;

            public Request(int attackerTroopId, int defenderTroopId, AttackTrigger attackTrigger = AttackTrigger.Player)
            {
                AttackerTroopId = attackerTroopId;
                DefenderTroopId = defenderTroopId;
                AttackTrigger = attackTrigger;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!_battleFacade.IsBattleActive)
                {
                    return Fail();
                }

                // A BlindFury attack is accepted only when the server created it, and it then
                // bypasses the turn, attacker and range checks below.
                if (request.AttackTrigger == AttackTrigger.BlindFury)
                {
                    if (!info.isServerCreatedRequest)
                    {
                        return Fail();
                    }

                    return Succeed();
                }

                if (!info.isServerCreatedRequest)
                {
                    if (!_battleFacade.Teams.GetContainsClient(_battleFacade.Teams.Current.Id, clientID))
                    {
                        return Fail();
                    }
                }

                IBattleTroopState attacker = _battleFacade.Troops.Current;

                if (request.AttackerTroopId != attacker.Id)
                {
                    return Fail();
                }

                IBattleTroopState defender = _battleFacade.Troops.Get(request.DefenderTroopId);

                if (defender == null)
                {
                    return Fail();
                }

                var targets = _battleFacade.Level.AllAttackableEnemiesFromCurrentPosition(attacker, false);

                if (!targets.Contains(defender))
                {
                    return Fail();
                }

                // The damage type is worked out from the attacker's current position. Invalid
                // fails, Melee and Ranged each need their own permission check, and any other type
                // is accepted without one.
                switch (BattleCalculator.GetDamageType(attacker, attacker.Position, defender.Position, _battleFacade.Level))
                {
                    case DamageType.Invalid:
                        return Fail();
                    case DamageType.Melee:
                        if (!attacker.GetCanAttackOtherTroopMelee(defender))
                        {
                            return Fail();
                        }

                        break;
                    case DamageType.Ranged:
                        if (!attacker.GetCanAttackOtherTroopRanged(defender))
                        {
                            return Fail();
                        }

                        break;
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                var troop = _battleFacade.Troops.Get(request.AttackerTroopId);
                var target = _battleFacade.Troops.Get(request.DefenderTroopId);

                DamageType damageType = _battleFacade.Troops.GetDamageType(troop, troop.Position, target);

                // Passed to every retaliation attempt below, so a Blind Fury attack can change
                // which retaliations are created.
                bool isBlindFury = request.AttackTrigger == AttackTrigger.BlindFury;
                
                // Null unless the attack is melee; both loops that read it are behind the same
                // melee test.
                List<IBattleTroopState> splashTargets = null;

                if (damageType == DamageType.Melee)
                {
                    RetaliateBattleTroopCommand.Request retaliateRequest;
                    BattleAttackUtilities.GetSplashTargets(_battleFacade, troop, target.Position, damageType, out splashTargets, out List<IMapEntity> _);
                    
                    // The main defender is tried first, then each splash target, with the flag
                    // true before the attack and false after it; each call adds a request only
                    // when it returns true.
                    if (BattleAttackUtilities.TryCreateRetaliation(troop, target, true, isBlindFury, out retaliateRequest))
                    {
                        Add(retaliateRequest);
                    }

                    foreach (var state in splashTargets)
                    {
                        if (BattleAttackUtilities.TryCreateRetaliation(troop, state, true, isBlindFury, out RetaliateBattleTroopCommand.Request retaliateRequest2))
                        {
                            Add(retaliateRequest2);
                        }
                    }
                }

                // The attack request keeps the original trigger, whether Player, TroopAttacks or
                // BlindFury.
                Add(new PerformBattleTroopAttackCommand.Request(request.AttackerTroopId, request.DefenderTroopId, request.AttackTrigger));
                
                if (damageType == DamageType.Melee)
                {
                    RetaliateBattleTroopCommand.Request retaliateRequest;
                    
                    if (BattleAttackUtilities.TryCreateRetaliation(troop, target, false, isBlindFury, out retaliateRequest))
                    {
                        Add(retaliateRequest);
                    }

                    foreach (var state in splashTargets)
                    {
                        if (BattleAttackUtilities.TryCreateRetaliation(troop, state, false, isBlindFury, out RetaliateBattleTroopCommand.Request retaliateRequest2))
                        {
                            Add(retaliateRequest2);
                        }
                    }
                }

                // Blind Fury and any other trigger stop here, so they queue neither a follow-up
                // attack nor a turn end. A Player attack queues a TroopAttacks attack, and that
                // one, if it passes validation, queues another, so the chain continues until the
                // validator rejects one.
                if (request.AttackTrigger == AttackTrigger.Player || request.AttackTrigger == AttackTrigger.TroopAttacks)
                {
                    Add(new Request(request.AttackerTroopId, request.DefenderTroopId, AttackTrigger.TroopAttacks));
                    // Unlike the map-entity attack, the turn end names the attacker rather than
                    // the troop current at build time.
                    Add(new AutoEndBattleTurnCommand.Request(request.AttackerTroopId));
                }
            }
        }
    }
}
