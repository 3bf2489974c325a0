/*
 * Builds battle troop states on the server, either from a troop that already exists or from a unit
 * reference placed for a commander. Both paths set base stats first, then reset the per-battle
 * counters through ResetBattleTroop. ApplyCheats runs after that so the debug overrides win over
 * the stat values. Bacterias are attached last, each with a fresh id.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleTroopFacade : CommonBattleTroopFacade, IServerBattleTroopFacade
    {
        private IClientSettings _clientSettings;
        private IFactionLookup _factionLookup;

        public ServerBattleTroopFacade(IBattleState battleState, ICommonBattleLevelFacade battleLevelFacade, ICommonBattleMapEntityFacade battleMapEntityFacade, ICacheManager cacheManager, IClientSettings clientSettings, IFactionLookup factionLookup)
            : base(battleState, battleLevelFacade, battleMapEntityFacade, cacheManager)
        {
            _clientSettings = clientSettings;
            _factionLookup = factionLookup;
        }

        /// <summary>
        /// Unique ids come from the given generator, and ParentTroopId ties the battle troop back
        /// to its source troop.
        /// </summary>
        public BattleTroopState Create(ITroopState troop, int battleCommanderId, IUniqueIdProvider idGenerator)
        {
            if (troop == null)
            {
                throw new ArgumentNullException(nameof(troop));
            }

            var result = new BattleTroopState(idGenerator.GenerateUniqueId())
            {
                ParentTroopId = troop.Id,
                TeamId = troop.TeamId,
                CommanderId = battleCommanderId,
                Stats = troop.Stats.GetCopy()
            };

            ResetBattleTroop(result, troop.Reference);
            ApplyCheats(result);

            // Each bacteria is re-created through Copy with a new id from the generator.
            for (int i = 0; i < troop.Bacterias.Count; i++)
            {
                result.Bacterias.Add(troop.Bacterias[i].Copy(idGenerator.GenerateUniqueId()));
            }

            // A troop whose parent is a garrison gets the Garrison status.
            if (troop.ParentType == TroopParentType.Garrison)
            {
                result.Statuses.Add(BacteriaOwnerStatus.Garrison);
            }

            return result;
        }

        /// <summary>
        /// Stats come from the unit definition, and ids come from the battle state rather than from
        /// a passed generator.
        /// </summary>
        public BattleTroopState Create(TroopReference troopRef, ICommanderState commander, Vector2Int position)
        {
            var result = new BattleTroopState(_battleState.GenerateUniqueId())
            {
                ParentTroopId = -1,
                TeamId = commander.TeamId,
                CommanderId = commander.Id,
            };

            var unitDef = _factionLookup.GetUnit(troopRef);
            
            result.Stats = unitDef.Stats.GetCopy();

            // Must run before the position assignment below, because ResetBattleTroop sets
            // Position to zero.
            ResetBattleTroop(result, troopRef);
            ApplyCheats(result);
            result.Position = position;
            // The size comes from the reference and replaces the size held in the copied unit
            // stats.
            result.Stats.Size = troopRef.Size;

            for (int i = 0; i < unitDef.Bacterias.Length; i++)
            {
                var def = unitDef.Bacterias[i];
                // Each bacteria from the definition becomes a reference that takes its duration
                // type and length from the definition. Its caster information comes from the
                // commander's level and current spell damage power percent.
                result.Bacterias.Add(new BacteriaReference
                (
                    _battleState.GenerateUniqueId(),
                    def.BacteriaType,
                    new BacteriaDuration(def.Duration.Type, def.Duration.Duration),
                    new BacteriaCasterInformation()
                    {
                        ScalingLevel = commander.Level,
                        SpellDamagePowerPercent = commander.Stats.SpellDamagePowerPercent.GetValue()
                    },
                    -1,
                    SpellTargetType.Empty
                ));
            }
            
            return result;
        }

        /// <summary>
        /// Gives the troop a new TroopReference built from the given one, and zeroes health lost,
        /// every action counter and the position.
        /// </summary>
        private void ResetBattleTroop(BattleTroopState troop, TroopReference reference)
        {
            troop.Reference = new TroopReference(reference);
            troop.HealthLost = 0;
            troop.AttacksMade = 0;
            troop.MovesTaken = 0;
            troop.RetaliationsMade = 0;
            troop.AttacksOfOpportunityMade = 0;
            troop.Position = Vector2Int.zero;
        }

        private void ApplyCheats(BattleTroopState troop)
        {
            // Movement is set to twice the default battle map width and initiative to 9999; the
            // damage cheat sets damage and both offenses to 9999.
            if (_clientSettings.Cheats.GiveTroopsMuchMovementAndInitiative)
            {
                troop.Stats.Movement.Overwrite(Constants.Battle.DEFAULT_MAP_SIZE.x * 2);
                troop.Stats.Initiative.Overwrite(9999);
            }

            if (_clientSettings.Cheats.GiveTroopsMuchDamage)
            {
                troop.Stats.Damage.Overwrite(new MinMax(9999, 9999));
                troop.Stats.RangedAttack.Offense.Overwrite(9999);
                troop.Stats.MeleeAttack.Offense.Overwrite(9999);
            }
        }
    }
}
