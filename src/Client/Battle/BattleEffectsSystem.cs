/*
 * Turns battle command events from the client battle facade into visual special effects on troop
 * views, map entity views or world positions, and removes looping effects when their cause ends.
 * Initialize first replays the bacteria effects already on troops, then subscribes each handler,
 * and Dispose unsubscribes them. The handlers share the injected managers plus three neutral
 * commander references built in Initialize, which the essence handler uses to filter receivers.
 * The spell and Faey fire handlers also hold back the command queue through the command waiter so
 * that later commands wait for their visuals.
 */
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.Entities.Battle;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Spells;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Events;

namespace SongsOfConquest.Client.Battle
{
  /// <summary>
  /// Lives from Initialize to Dispose and keeps no per-effect state of its own; the effects manager
  /// tracks active and looping effects.
  /// </summary>
  public class BattleEffectsSystem : IInitializable, IDisposable
  {
    private ISpecialEffectsManager _effectsManager;
    private IClientBattleFacade _battleFacade;
    private IBattleViewManager _battleViewManager;
    private IBattleMapEntityManager _battleMapEntityViewManager;
    private IBacteriaLookup _bacteriasLookup;
    private ISpellManifest _spellManifest;
    private ICartographyConverter _cartographyConverter;
    private ISpecialEffectsManifest _specialEffectsManifest;
    private IBattleHudSignals _hudSignals;
    private ITroopAbilityUtility _abilityUtility;
    private ICommandWaiter            _commandWaiter;
    private IClientSettings           _clientSettings;
    private IAsyncTaskProcessor        _asyncTaskProcessor;
    private ITime                      _time;
    /// <summary>
    /// Built in Initialize rather than the constructor and compared against commander references in
    /// IsFakeCommander.
    /// </summary>
    private CommanderReference _mrFake;
    private CommanderReference _mrGhost;
    private CommanderReference _mrBuilding;

    /// <summary>
    /// Only stores the injected dependencies; no event is subscribed until Initialize runs.
    /// </summary>
    [Inject]
    public BattleEffectsSystem(
      ISpecialEffectsManager effectsManager,
      IClientBattleFacade battleFacade,
      IBattleViewManager battleViewManager,
      IBattleMapEntityManager battleMapEntityViewManager,
      IBacteriaLookup bacteriasLookup,
      ISpellManifest spellSpellManifest,
      ICartographyConverter converter,
      ISpecialEffectsManifest specialEffectsManifest,
      IBattleHudSignals hudSignals, 
      ITroopAbilityUtility abilityUtility,
      ICommandWaiter commandWaiter,
      IClientSettings clientSettings,
      IAsyncTaskProcessor asyncTaskProcessor,
      ITime time
    )
    {
      _effectsManager = effectsManager;
      _battleFacade = battleFacade;
      _battleViewManager = battleViewManager;
      _battleMapEntityViewManager = battleMapEntityViewManager;
      _bacteriasLookup = bacteriasLookup;
      _spellManifest = spellSpellManifest;
      _cartographyConverter = converter;
      _specialEffectsManifest = specialEffectsManifest;
      _hudSignals = hudSignals;
      _abilityUtility = abilityUtility;
      _commandWaiter = commandWaiter;
      _clientSettings = clientSettings;
      _asyncTaskProcessor = asyncTaskProcessor;
      _time = time;
    }

    public  void Initialize(){
            // Runs before subscribing, so bacteria that troops already carry get their visuals
            // now, and any added later arrive through OnBacteriaAdded instead.
            AddAllEffects();
            _battleFacade.Commands.OnSpellCasted += HandleSpellsCasted;
            _battleFacade.Commands.OnBacteriaAdded += HandleBacteriaAdded;
            _battleFacade.Commands.OnBacteriaRemoved += HandleBacteriaRemoved;
            _battleFacade.Commands.OnBacteriaModifierApplied += HandleBacteriaModifierApplied;
            _battleFacade.Commands.OnAttack += HandleAttack;
            _battleFacade.Commands.OnTroopGenerateEssence += HandleTroopGeneratedEssence;
            _battleFacade.Commands.OnFaeyFire += HandleFaeyFire;
            _battleFacade.Commands.OnPushed += HandlePushed;
            _battleFacade.Commands.OnTroopAbilityActivationBegun += HandleAbilityBegun;
            _battleFacade.Commands.OnMoved += HandleMoved;
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;
            _battleFacade.Commands.OnSurrender += HandleSurrender;
            // Assigned after the subscriptions, which is fine because the essence handler only
            // reads them when an event fires.
            _mrFake = new CommanderReference(NeutralCommanderTypes.MrFake);
            _mrGhost = new CommanderReference(NeutralCommanderTypes.MrGhost);
            _mrBuilding = new CommanderReference(NeutralCommanderTypes.MrBuilding);
        }
        
        /// <summary>
        /// Mirrors Initialize; for standard C# events, removing a handler that HandleSurrender
        /// already removed has no effect.
        /// </summary>
        public void Dispose(){
            _battleFacade.Commands.OnSpellCasted -= HandleSpellsCasted;
            _battleFacade.Commands.OnBacteriaAdded -= HandleBacteriaAdded;
            _battleFacade.Commands.OnBacteriaRemoved -= HandleBacteriaRemoved;
            _battleFacade.Commands.OnBacteriaModifierApplied -= HandleBacteriaModifierApplied;
            _battleFacade.Commands.OnAttack -= HandleAttack;
            _battleFacade.Commands.OnTroopGenerateEssence -= HandleTroopGeneratedEssence;
            _battleFacade.Commands.OnFaeyFire -= HandleFaeyFire;
            _battleFacade.Commands.OnPushed -= HandlePushed;
            _battleFacade.Commands.OnTroopAbilityActivationBegun -= HandleAbilityBegun;
            _battleFacade.Commands.OnMoved -= HandleMoved;
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
            _battleFacade.Commands.OnSurrender -= HandleSurrender;
        }

    /// <summary>
    /// After a surrender only the turn marker and essence effects stop; every other handler stays
    /// subscribed until Dispose.
    /// </summary>
    private void HandleSurrender(int obj)
    {
      _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
      _battleFacade.Commands.OnTroopGenerateEssence -= HandleTroopGeneratedEssence;
    }

    private void HandleNewTurn(SongsOfConquest.Common.Battle.Facade.OnNewTurnPayload payload)
    {
      // Clears looping effect 211, the same id HandleMoved places on enemy positions, so markers
      // from the previous troop's turn go away before the next troop is marked.
      _effectsManager.RemoveLoopingEffect(211);
      var aliveState = _battleFacade.Troops.Get(payload.NewTroopId);
      // Effect 215 goes only on a new current troop that is alive and not burrowing.
      if (aliveState.GetIsAlive() && !aliveState.IsBurrowing)
      {
        var turnEffect = _specialEffectsManifest.GetEffectBlueprint(215);
        _effectsManager.Apply(
          turnEffect.Id,
          _battleViewManager.GetTroopView(payload.NewTroopId)
        );
      }
    }

    /// <summary>
    /// Places effect 211 on every enemy the troop can attack from where it stopped, but only when
    /// the move used all its moves, it cannot attack at range, the local team is acting and no
    /// enemy is melee-attackable from its current position; a troop with 2 moves left returns at
    /// the second check.
    /// </summary>
    private void HandleMoved(IBattleTroopState troop, List<Vector2Int> path, int previousMovesLeft)
    {
      if (_clientSettings.Debug.DisableBattleUIAndHoverElements)
      {
        return;
      }
      
      if (troop.MovesLeft != 0)
      {
        return;
      }

      if (troop.GetCanAttackRanged())
      {
        return;
      }

      if (!_battleFacade.Teams.IsCurrentLocal)
      {
        return;
      }
      
      if (_battleFacade.Level.HasMeleeAttackableEnemiesAtCurrentPosition(troop))
      {
        return;
      }

      var enemies = _battleFacade.Level.AllAttackableMapEntitiesFromCurrentPosition(troop);

      foreach (var enemy in enemies)
      {
        // Both checks are repeated per enemy; if the battle has ended or the moved troop is no
        // longer first in the queue, no marker is placed.
        if (_battleFacade.IsBattleActive == false)
        {
          continue;
        }

        if (_battleFacade.Queue.CurrentTroopId != troop.Id)
        {
          continue;
        }

        var worldPos = _cartographyConverter.PointToWorld(enemy.Position.ToInt2(), -1);
        worldPos = new float3(worldPos.x, worldPos.y, worldPos.z);
        _effectsManager.Apply(211, worldPos);
      }
    }

    private void HandleAbilityBegun(int troopId, TroopAbilityType troopAbilityType, Vector2Int? a)
    {
      // Every ability plays its own special effect on the acting troop's view; the definition's
      // SpecialEffect is cast to ushort for the manifest lookup.
      var troopAbility = _abilityUtility.GetAbilityDefinition(troopAbilityType);
      var effectBlueprint = _specialEffectsManifest.GetEffectBlueprint((ushort)troopAbility.SpecialEffect);
      _effectsManager.Apply(effectBlueprint.Id, _battleViewManager.GetTroopView(troopId));

      if (troopAbility.Category == TroopAbilityCategory.SummonTroop)
      {
        var troop = _battleFacade.Troops.Get(troopId);
        var isLeftTeam = _battleFacade.Teams.AttackingTeam.Id == troop.TeamId;
        // A summon effect goes one tile in front of the summoner: x + 1 for the attacking team, x
        // - 1 otherwise, so an attacking troop at (4,2) gives (5,2); isLeftTeam also sets the
        // effect's facing.
        var position = troop.Position + new Vector2Int(isLeftTeam ? 1 : -1, 0);
        var worldPos = _cartographyConverter
          .PointToWorld(position.ToInt2(), -1);
        _effectsManager.Apply(
          (ushort)troopAbility.SummonEffect, 
          worldPos, isLeftTeam
        );
      }
    }

    private void HandleTroopGeneratedEssence(OnTroopGenerateEssencePayload payload)
    {
      var receivingCommandState = _battleFacade.Commanders.Get(payload.ReceivingCommanderId);
      // No essence effect when the receiving commander has TeamFactionIndex 0 or is one of the
      // three neutral references.
      var isNeutral = receivingCommandState.TeamFactionIndex == 0;
      if (isNeutral)
      {
        return;
      }
      
      var commanderReference = receivingCommandState.Reference;
      if (IsFakeCommander(commanderReference))
      {
        return;
      }
            
      var effectBlueprint = _specialEffectsManifest.GetEffectBlueprint(10);
      var target = _battleViewManager.GetTroopView(payload.TroopId);
      // EffectTeamId is set on the view before Apply so that effect 10 is applied with the
      // receiving commander's team.
      target.EffectTeamId = _battleFacade.Commanders.Get(payload.ReceivingCommanderId).TeamId;
      _effectsManager.Apply(effectBlueprint.Id, target);
    }

    private bool IsFakeCommander(CommanderReference commanderReference)
    {
      return commanderReference.Equals(_mrFake)
        || commanderReference.Equals(_mrGhost)
        || commanderReference.Equals(_mrBuilding);
    }

    /// <summary>
    /// For each damage result, records it on the target view and schedules effect 204 between
    /// attacker and target, staggered 0.1 s per index (0, 0.1, 0.2 s for three targets).
    /// </summary>
    private void HandleFaeyFire(OnFaeyFirePayload payload)
    {
      var attackerView = _battleViewManager.GetTroopView(payload.AttackerId);

      var totalDistance = 0f;
      for (var i = 0; i < payload.DamageResults.Count; i++)
      {
        var damageResult = payload.DamageResults[i];
        var targetTroopView = _battleViewManager.GetTroopView(damageResult.StateId);
        targetTroopView.SetLastDamageResult(false, damageResult);
        var distance = Vector3.Distance(attackerView.WorldPosition, targetTroopView.WorldPosition);
        // Despite its name totalDistance keeps the largest attacker-to-target distance, not a sum.
        totalDistance = Mathf.Max(distance, totalDistance);
        _asyncTaskProcessor.Delay(0.1f * i, _time).Wait(
          () =>
          {
            _effectsManager.Apply(204, new List<ISpecialEffectTarget>() { attackerView, targetTroopView }, attackerView.IsLookingRight);
          }
        );
      }
      
      // Holds the command queue 0.09 s per world unit of that largest distance, so a farthest
      // target 10 units away gives 0.9 s.
      _commandWaiter.Wait(.09f * totalDistance);
    }

    private void HandlePushed(IBattleTroopState troop, bool isFirstPart)
    {
      // A push is reported in two parts; only the second one, after the troop has moved, plays
      // effect 159 on the view and effect 73 at its new tile, both flipped by its facing.
      if (isFirstPart)
      {
        return;
      }
      
      var view = _battleViewManager.GetTroopView(troop.Id);
      _effectsManager.Apply(159, view, view.IsLookingRight);
      var effectPos = _cartographyConverter.PointToWorld(troop.Position.ToInt2(), -1);
      _effectsManager.Apply(73, effectPos, view.IsLookingRight);
    }

    private void HandleAttack(OnAttackPayload payload)
    {
      // Only retaliation (effect 45) and overwatch (effect 202) attacks show an effect on the
      // attacker; the other listed triggers do nothing, and any AttackTrigger value not listed
      // throws, so a new trigger must be added to this switch.
      switch (payload.Result.AttackTrigger)
      {
        case AttackTrigger.Retaliation:
          var effectBlueprint = _specialEffectsManifest.GetEffectBlueprint(45);
          _effectsManager.Apply(effectBlueprint.Id, _battleViewManager.GetTroopView(payload.AttackerId));
          break;
        case AttackTrigger.Overwatch:
        {
          if (payload.Result.AttackTrigger != AttackTrigger.Overwatch)
          {
            break;
          }
        
          var shotBlueprint = _specialEffectsManifest.GetEffectBlueprint(202);
          _effectsManager.Apply(shotBlueprint.Id, _battleViewManager.GetTroopView(payload.AttackerId));
          break;
        }
        case AttackTrigger.Invalid:
        case AttackTrigger.Player:
        case AttackTrigger.Opportunity:
        case AttackTrigger.TroopAttacks:
        case AttackTrigger.Spearwall:
        case AttackTrigger.BlindFury:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void HandleSpellsCasted(SpellCastResponse spellResponse)
    {
      // Resolves the spell definition from the response identifier and picks the tier that was
      // cast; that tier's BattleSpecialEffect is applied once across all gathered targets.
      var tier = spellResponse.Identifier.ToSpellDefinition(_spellManifest).GetTier(spellResponse.Tier);
      var affected = new List<ISpecialEffectTarget>();

      foreach (var target in spellResponse.TargetsAffected)
      {
        // Tiles become world-position targets, troops and map entities use their views, and any
        // other target type is dropped from the list.
        switch (target.TargetType)
        {
          case SpellTargetDefinition.Type.Tile:
            var worldPosition = _cartographyConverter.PointToWorld(target.Position.ToInt2(), -1);
            var positionTarget = new WorldPositionSpecialEffectTarget(worldPosition);
            affected.Add(positionTarget);
            break;
          case SpellTargetDefinition.Type.Troop:
            affected.Add(_battleViewManager.GetTroopView(target.Id));
            break;
          case SpellTargetDefinition.Type.MapEntity:
            affected.Add(_battleMapEntityViewManager.GetView(target.Id));
            break;
        }
      }

      var asyncTask = _effectsManager.Apply((ushort)tier.BattleSpecialEffect, affected, spellResponse.IsFlipped);
      asyncTask.Wait(
        () =>
        {
          // The HUD is told the spell visual finished only when the effect task completes.
          _hudSignals.OnSpellEffectComplete?.SafeInvoke();
        }
      );

      // Uses float.MaxValue as the limit, so the next command waits until the spell effect task
      // completes; the class name labels the wait.
      _commandWaiter.Wait(asyncTask, GetType().Name, float.MaxValue);
    }
        
    /// <summary>
    /// Replays HandleBacteriaAdded for every bacteria on every troop present when Initialize runs.
    /// </summary>
    private void AddAllEffects()
    {
      var troops = _battleFacade.Troops.All;
      for(var i = 0; i < troops.Count; i++)
      {
        var troop = troops[i];
        for(var j = 0; j < troop.Bacterias.Count; j++)
        {
          HandleBacteriaAdded(troop.Id, troop.Bacterias[j]);
        }
      }
    }

    private void HandleBacteriaModifierApplied(int troopId, BacteriaReference bacteriaRef)
    {
      var effectEntry = _bacteriasLookup.GetModifierSpecialEffect(bacteriaRef.BacteriaType);
      // A lookup entry whose Id is 1 applies nothing here; HandleBacteriaAdded makes the same
      // check.
      if (effectEntry.Id == 1)
      {
        return;
      }

      _effectsManager.Apply(effectEntry.Id, _battleViewManager.GetTroopView(troopId));
    }

    private void HandleBacteriaAdded(int troopId, BacteriaReference bacteriaRef)
    {
      var effectEntry = _bacteriasLookup.GetSpecialEffect(bacteriaRef.BacteriaType);
      if (effectEntry.Id == 1)
      {
        return;
      }

      var view = _battleViewManager.GetTroopView(troopId);
      // Bacteria effects follow the troop's facing, unlike modifier effects.
      _effectsManager.Apply(effectEntry.Id, view, view.IsLookingRight);
    }

    /// <summary>
    /// Removes the bacteria's looping effect from its troop, then scans every troop for a modifier
    /// whose BacteriaReferenceId matches the removed bacteria, because modifier effects can sit on
    /// troops other than the carrier; troops with null BacteriaModifiers are skipped.
    /// </summary>
    private void HandleBacteriaRemoved(int troopId, BacteriaReference bacteriaRef)
    {
      var specialEffectEntry = _bacteriasLookup.GetSpecialEffect(bacteriaRef.BacteriaType);
      var troopView = _battleViewManager.GetTroopView(troopId);
      _effectsManager.RemoveLoopingEffect(specialEffectEntry.Id, troopView);
      
      foreach (var allTroopView in _battleFacade.Troops.All)
      {
        if(allTroopView.BacteriaModifiers == null)
          continue;
        
        var existingModifier = allTroopView.BacteriaModifiers
          .FirstOrDefault(x => x.BacteriaReferenceId == bacteriaRef.Id);
                
        if(existingModifier!=null)
          RemoveBacteriaModifier(allTroopView.Id, bacteriaRef);
      }
    }

    /// <summary>
    /// Counterpart to HandleBacteriaModifierApplied: the modifier effect id comes from the same
    /// lookup method, so the looping effect removed matches the one applied.
    /// </summary>
    private void RemoveBacteriaModifier(int troopId, BacteriaReference bacteriaRef)
    {
      var specialEffectEntry = _bacteriasLookup.GetModifierSpecialEffect(bacteriaRef.BacteriaType);
      var troopView = _battleViewManager.GetTroopView(troopId);
      _effectsManager.RemoveLoopingEffect(specialEffectEntry.Id, troopView);
    }
  }
}
