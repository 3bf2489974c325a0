/*
 * Battle command surface. Settable delegate properties notify about moves, attacks, damage,
 * bacteria, abilities, spells, map entities, the queue and the battle lifecycle. Paired
 * Can-and-act methods test and issue moves, attacks, abilities, spells and turn ends. Action and
 * System.Action name the same delegate type here because System is imported.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using SongsOfConquest.Common.Events;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// BattleCommand-specific battle information retrieval to be handed over to downstream BattleView layer.
    /// </summary>
    public interface ICommonBattleCommandsFacade
    {
        /// <summary>
        /// These are properties, not events. Assigning with = replaces every handler, += reads,
        /// combines and writes back, and any holder can invoke or clear them. Invoking one that
        /// holds null throws, so calls need ?.Invoke.
        /// </summary>
        System.Action OnAnyCommand { get; set; }

        System.Action<IBattleResult> OnBattleResult { get; set; }
        System.Action<OnNewTurnPayload> OnNewTurn { get; set; }
        System.Action OnNewRound { get; set; }

        System.Action<int> OnRestrictionAdded { get; set; }
        System.Action<int> OnRestrictionRemoved { get; set; }

        /// <summary>
        /// Begun passes an int, the ability type and an optional cell. Completed passes only the
        /// int and the type. Deactivated adds a bool between them.
        /// </summary>
        System.Action<int, TroopAbilityType, Vector2Int?> OnTroopAbilityActivationBegun { get; set; }
        System.Action<int, TroopAbilityType> OnTroopAbilityActivationCompleted { get; set; }
        System.Action<int, bool, TroopAbilityType> OnTroopAbilityDeactivated { get; set; }

        /// <summary>
        /// OnMoved passes the troop, a list of cells and an int; OnBullRushed passes the troop with
        /// an array of cells.
        /// </summary>
        System.Action<IBattleTroopState, List<Vector2Int>, int> OnMoved { get; set; }
        System.Action<IBattleTroopState> OnTeleported { get; set; }
        System.Action<IBattleTroopState, bool> OnPushed { get; set; }
        System.Action<IBattleTroopState> OnBurrowDown { get; set; }
        System.Action<IBattleTroopState, bool> OnBurrowUp { get; set; }
        Action<IBattleTroopState, Vector2Int[]> OnBullRushed { get; set; }
        System.Action<int> OnSurrender { get; set; }
        System.Action<OnAttackPayload> OnAttack { get; set; }
        System.Action<OnDamagePayload> OnDamage { get; set; }
        System.Action<OnFaeyFirePayload> OnFaeyFire { get; set; }

        /// <summary>
        /// All three pass an int together with the BacteriaReference involved.
        /// </summary>
        System.Action<int, BacteriaReference> OnBacteriaAdded { get; set; }
        System.Action<int, BacteriaReference> OnBacteriaRemoved { get; set; }
        System.Action<int, BacteriaReference> OnBacteriaModifierApplied { get; set; }

        System.Action<int> OnTroopStatisticChanged { get; set; }

        System.Action<int> OnMapEntityCreated { get; set; }
        System.Action<int> OnMapEntityDestroyed { get; set; }

        System.Action OnQueueChanged { get; set; }

        Action<OnEssenceWalletChangedPayload> OnEssenceWalletChanged { get; set; }
        Action<OnTroopGenerateEssencePayload> OnTroopGenerateEssence { get; set; }
        System.Action<OnBattleOverPayload> OnBattleOver { get; set; }
        System.Action OnBeginBattle { get; set; }
        System.Action<OnHostMigratedPayload> OnHostMigrated { get; set; }
        System.Action<SpellCastResponse> OnSpellCasted { get; set; }

        System.Action<OnBattleAiModeChangedPayload> OnAiModeChanged { get; set; }
        Action<OnTroopCreatedPayload> OnTroopCreated { get; set; }
        Action<OnClientSyncStateChangedPayload> OnClientSyncStateChanged { get; set; }

        /// <summary>
        /// In both UseTroopAbility and CanUseTroopAbility the position is optional and defaults to
        /// null, so the check can use the same arguments as the use.
        /// </summary>
        void UseTroopAbility(int troopId, Vector2Int? position = null);
        bool CanUseTroopAbility(int troopId, Vector2Int? position = null);

        bool CanWait();

        void EndTurn();

        /// <summary>
        /// Move and Attack take a troop id and a target cell; CanMove and CanAttack mirror them
        /// with identical parameters.
        /// </summary>
        void Move(int troopId, Vector2Int destination);
        bool CanMove(int troopId, Vector2Int destination);

        void Attack(int troopId, Vector2Int point);
        bool CanAttack(int troopId, Vector2Int point);
        bool CanEndTurn();
        /// <summary>
        /// CastSpell and CanCastSpell take a casting team id rather than a troop id, plus the spell
        /// type and its list of target cells.
        /// </summary>
        void CastSpell(int castingTeamId, SpellTypes spellType, List<Vector2Int> points);

        bool CanCastSpell(int castingTeamId, SpellTypes spellType, List<Vector2Int> points);

        /// <summary>
        /// Sends the result of a map-entity interaction for an interactor at a cell; the component
        /// is identified by a runtime System.Type.
        /// </summary>
        void SendInteractionResult(int interactorId, Vector2Int interactionPoint, Type componentType, IMapEntityResult result);
    }
}
