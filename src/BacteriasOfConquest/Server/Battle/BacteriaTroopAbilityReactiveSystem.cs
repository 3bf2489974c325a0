/*
 * Ends the current turn when a troop finishes activating a Bacteria-category ability, and records
 * that troop with its ability. When that troop's next turn starts, the ability is deactivated and
 * the record is dropped. Abilities of other categories pass through untouched. The dictionary is
 * the only state shared between the handlers, and leaving the battle empties it.
 */
using System.Collections.Generic;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Server.Battle;
using UnityEngine;

namespace BacteriasOfConquest.Server.Battle
{
    public class BacteriaTroopAbilityReactiveSystem : AbstractTroopAbilityReactiveSystem
    {
        readonly ITroopAbilityUtility _troopAbilityUtility;
        /// <summary>
        /// Keyed by troop id, so each troop holds at most one recorded ability.
        /// </summary>
        readonly Dictionary<int, TroopAbilityType> _troopsWithBacterias = new();
    
        public BacteriaTroopAbilityReactiveSystem(
            IServerCommandProcessor commandProcessor,
            IServerBattleFacade battleFacade,
            ITroopAbilityUtility troopAbilityUtility) 
            : base(commandProcessor, battleFacade)
        {
            _troopAbilityUtility = troopAbilityUtility;
        }

        protected override void HandleTroopAbilityActivationCompleted(int troopId, TroopAbilityType troopAbility, Vector2Int targetCell)
        {
            if (_troopAbilityUtility.GetAbilityDefinition(troopAbility).Category != TroopAbilityCategory.Bacteria) return;
        
            EndCurrentTurn();
            // The turn has already ended by this point. For a duplicate troop id, TryAdd keeps the
            // first stored ability and only an error is logged.
            if (!_troopsWithBacterias.TryAdd(troopId, troopAbility))
            {
                Debug.LogError($"Tried to store that troop {troopId} has activated ability {troopAbility} but it is already stored as having activated ability {_troopsWithBacterias[troopId]}.");
            }
        }

        protected override void HandleNewTurn(int newTurnTroopId)
        {
            if (_troopsWithBacterias.ContainsKey(newTurnTroopId))
            {
                // The record is removed only after deactivation, so each activation is undone
                // once.
                DeactivateTroopAbility(newTurnTroopId, _troopsWithBacterias[newTurnTroopId], true);
                _troopsWithBacterias.Remove(newTurnTroopId);
            }
        }

        public override void HandleBattleExit()
        {
            // Without this, records would carry over into the next battle.
            _troopsWithBacterias.Clear();
        }
    }
}
