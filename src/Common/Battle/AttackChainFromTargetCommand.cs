/*
 * Spreads a fixed amount of damage from one troop to a random chain of nearby troops.
 * GetChainTargets walks hop by hop from the main target. Each hop picks a random living,
 * magic-vulnerable troop within MaxHexagonDistance of the previous pick that is not already in the
 * chain. The response builder turns the resulting list into one DamageBattleTroopCommand request
 * per troop, all with the same damage, type and bacteria type. Only server-created requests naming
 * an existing main target are accepted.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Battle.States;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class AttackChainFromTargetCommand : ICommandContainer
    {
        /// <summary>
        /// Public, static and writable; changing it alters the hop range for every chain.
        /// </summary>
        public static int MaxHexagonDistance = 2;

        public class Request : ICommandRequest
        {
            public int MainTargetTroopId;
            public int TargetChainAmount;
            public int Damage;
            public DamageType DamageType;
            public BacteriaTypes? BacteriaType;

            public Request(int mainTargetTroopId, int targetChainAmount, int damage, DamageType damageType, BacteriaTypes? bacteriaType = null)
            {
                MainTargetTroopId = mainTargetTroopId;
                TargetChainAmount = targetChainAmount;
                Damage = damage;
                DamageType = damageType;
                BacteriaType = bacteriaType;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return new ValidationResult(info.isServerCreatedRequest && _battleFacade.Troops.Get(request.MainTargetTroopId) != null);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                var targets = GetChainTargets(_battleFacade.Troops.Get(request.MainTargetTroopId), _battleFacade, request.TargetChainAmount);

                //if the current troop is on the list, move it to the end of the list
                if (targets.Contains(_battleFacade.Troops.Current))
                {
                    targets.Remove(_battleFacade.Troops.Current);
                    targets.Add(_battleFacade.Troops.Current);
                }

                // Damage to the acting troop is queued last. When the current troop dies,
                // CalculatedDamageBattleTroopCommand queues the turn end, so the other targets are
                // damaged before that happens.
                foreach (var troop in targets)
                {
                    Add(new DamageBattleTroopCommand.Request(troop.Id, request.Damage, request.DamageType, request.MainTargetTroopId,false, request.BacteriaType));
                }
            }
        }

        /// <summary>
        /// The main target is always the first entry and is not filtered for magic immunity. The
        /// loop is do-while, so one hop is tried even when maxChains is 0 or less, giving at most
        /// two troops; otherwise the list holds at most maxChains + 1. Example with maxChains 2:
        /// main A, hop to B, hop to C, giving [A, B, C]. The walk stops early if a hop finds no
        /// candidate.
        /// </summary>
        public static List<IBattleTroopState> GetChainTargets(IBattleTroopState target, ICommonBattleFacade battleFacade, int maxChains)
        {
            var currentTroopState = target;
            var currentChainAmount = 0;
            var chainTargets = new List<IBattleTroopState> {currentTroopState};

            do
            {
                //get random troop within max hex distance of current
                var currentTroopsWithinRange = battleFacade.Level.AllTroopsInRange(currentTroopState, MaxHexagonDistance).Where(x => x.GetIsAlive() &&
                    x != currentTroopState && !chainTargets.Contains(x) && !x.IsImmuneToMagic()).ToList();

                //no more troops in range
                if (currentTroopsWithinRange.Count == 0)
                {
                    break;
                }

                // The out parameter overwrites currentTroopState, so the next hop searches around
                // the new pick. The seed adds the id of the troop being hopped from, so each hop
                // draws with a different seed derived from InstanceRandomSeed.
                currentTroopsWithinRange.GetRandom(out currentTroopState, battleFacade.InstanceRandomSeed + currentTroopState.Id);
                chainTargets.Add(currentTroopState);
                currentChainAmount++;
            }
            while (currentChainAmount < maxChains);

            return chainTargets;
        }
    }
}
