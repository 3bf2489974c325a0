/*
 * Turns a requested damage amount into a DamageResult and applies it to a troop. The validator
 * rejects magic-immune targets of Disease, Poison or Slime bacteria with a dedicated code. Any
 * other request must be server-created, have a valid damage type and target a living troop. The
 * response builder scales spell and bacteria damage by the target's resistance and computes the
 * result from health, max health and size. It hands that result to
 * CalculatedDamageBattleTroopCommand, whose response is executed here by writing health lost and
 * size back to the troop.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle.States;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class DamageBattleTroopCommand : ICommandContainer
    {
        /// <summary>
        /// Passed to Fail for the magic-immunity rejection, so that case carries its own code.
        /// </summary>
        public const byte ImmuneToMagicDamage = 10;
        
        public class Request : ICommandRequest
        {
            public int TargetTroopId;
            public int DesiredDamage;
            public DamageType DamageType;
            public int AttackingTroopId;
            public bool IsSplashDamage;
            public BacteriaTypes? BacteriaType;

            public Request(int targetTroopId, int desiredDamage, DamageType damageType, int attackingTroopId = -1, bool isSplashDamage = false, BacteriaTypes? bacteriaType = null)
            {
                TargetTroopId = targetTroopId;
                DesiredDamage = desiredDamage;
                DamageType = damageType;
                AttackingTroopId = attackingTroopId;
                IsSplashDamage = isSplashDamage;
                BacteriaType = bacteriaType;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var target = _battleFacade.Troops.Get(request.TargetTroopId);

                // Runs before the server-created check, so an immune target of these three
                // bacteria gets this code whoever sent the request. Other bacteria types fall
                // through to the general checks.
                if (target != null && target.IsImmuneToMagic() && request.BacteriaType.HasValue)
                {
                    if (request.BacteriaType.Value == BacteriaTypes.Disease || request.BacteriaType.Value == BacteriaTypes.Poison || request.BacteriaType.Value == BacteriaTypes.Slime)
                    {
                        return Fail(ImmuneToMagicDamage);
                    }
                }

                return new ValidationResult(
                    info.isServerCreatedRequest && 
                    request.DamageType != DamageType.Invalid && 
                    target != null && 
                    target.GetIsAlive()
                );
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                var target = _battleFacade.Troops.Get(request.TargetTroopId);

                // Resistance is a percentage: 25 gives a multiplier of 0.75, so a desired 20
                // becomes 15.
                float resistancePercent = 1f - target.Stats.SpellDamageResistancePercent.GetValue() * 0.01f;
                
                int desiredDamage = request.DesiredDamage;
                
                // Only Spell and Bacteria damage are scaled; every other type keeps the requested
                // amount.
                switch (request.DamageType)
                {
                    case DamageType.Spell:
                        desiredDamage = Mathf.RoundToInt(desiredDamage * resistancePercent);
                        break;
                    case DamageType.Bacteria:
                        desiredDamage = Mathf.RoundToInt(desiredDamage * resistancePercent);
                        break;
                }
                
                DamageResult damage = BattleCalculator.GenerateDamageResult(
                    target.CurrentHealth, 
                    target.Stats.MaxHealth.GetValue(), 
                    target.Stats.Size, 
                    desiredDamage);
                
                // GenerateDamageResult only receives numbers, so the target id and damage type are
                // set afterwards; CalculatedDamageBattleTroopCommand looks the troop up by
                // StateId.
                damage.StateId = request.TargetTroopId;
                damage.Type = request.DamageType;

                Add(new CalculatedDamageBattleTroopCommand.Request(damage, request.AttackingTroopId, request.IsSplashDamage, request.BacteriaType));
            }
        }

        /// <summary>
        /// Response for DamageBattleTroopCommand
        /// </summary>
        public class Response : ICommandResponse
        {
            public DamageResult Damage;
            public int AttackingTroopId;
            public bool IsSplashDamage;
            /// <summary>
            /// Stored as an int, with -1 meaning none; this flattens the request's nullable enum.
            /// </summary>
            public int BacteriaType;

            public Response(DamageResult damage, int attackingTroopId = -1, bool isSplashDamage = false, int bacteriaType = -1)
            {
                Damage = damage;
                AttackingTroopId = attackingTroopId;
                IsSplashDamage = isSplashDamage;
                BacteriaType = bacteriaType;
            }

            /// <summary>
            /// A negative value gives false and a null type; any other value is cast back to
            /// BacteriaTypes.
            /// </summary>
            public bool TryGetBacteriaType(out BacteriaTypes? type)
            {
                type = null;
                
                if (BacteriaType < 0)
                {
                    return false;
                }
                
                type = (BacteriaTypes)BacteriaType;
                
                return true;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var target = _battleFacade.Troops.Get(response.Damage.StateId);
                
                // Health is stored as the amount lost, so HealthAfter is converted against the
                // current max health. Example: max 30 and HealthAfter 12 give HealthLost 18.
                target.HealthLost = target.Stats.MaxHealth.GetValue() - response.Damage.HealthAfter;
                target.Stats.Size = response.Damage.SizeAfter;
				
				// Once a troop's size reaches zero, the troops' dynamic map cache is reset so that
				// it is rebuilt after the death.
				if (target.Stats.Size <= 0)
				{
					_battleFacade.Troops.ResetDynamicMapCache();
				}
            }
        }
    }
}
