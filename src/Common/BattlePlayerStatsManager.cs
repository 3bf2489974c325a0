/*
 * Records battle statistics for the local human player: rounds played, successful spell casts,
 * damage dealt by type, and units killed and lost. Initialize and Dispose attach and detach the
 * handlers on the battle command events. HandleBeginBattle refreshes a static editor flag that the
 * public static tracking checks also read. Quick battles, editor runs, and non-human or non-local
 * teams are never counted. Each damage event is split into damage credited to the opposing side
 * and kills or losses credited to whichever side is tracked.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using System;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Gamestate;
using BattleFacade=SongsOfConquest.Common.Battle.Facade;

namespace SongsOfConquest.Common {
	public class BattlePlayerStatsManager : IInitializable, IDisposable {
		private readonly IClientAdventureFacade _adventureFacade;
		private readonly IClientBattleFacade _battleFacade;
		private readonly IPlayerStatsWriter _playerStatsWriter;
		private readonly IGame _game;

		/// <summary>
		/// Static, so the value from the most recent battle start is shared by every instance and
		/// every caller of the static checks; false until a battle begins.
		/// </summary>
		private static bool _runningFromMapEditor;

		[Zenject.Inject]
		public BattlePlayerStatsManager(IClientAdventureFacade adventureFacade, IClientBattleFacade battleFacade, IPlayerStatsWriter playerStatsWriter, IGame game) {
			_adventureFacade = adventureFacade;
			_battleFacade = battleFacade;
			_playerStatsWriter = playerStatsWriter;
			_game = game;
		}

		public void Initialize() {
			_battleFacade.Commands.OnBeginBattle += HandleBeginBattle;
			_battleFacade.Commands.OnNewRound += HandleNewRound;
			_battleFacade.Commands.OnSpellCasted += HandleSpellCasted;
			_battleFacade.Commands.OnDamage += HandleDamage;
		}

		public void Dispose() {
			_battleFacade.Commands.OnBeginBattle -= HandleBeginBattle;
			_battleFacade.Commands.OnNewRound -= HandleNewRound;
			_battleFacade.Commands.OnSpellCasted -= HandleSpellCasted;
			_battleFacade.Commands.OnDamage -= HandleDamage;
		}

		private void HandleBeginBattle() {
			_runningFromMapEditor = _game.properties.GetStartedFromEditor();
		}

		/// <summary>
		/// Counts the round when at least one side of the battle is a tracked team.
		/// </summary>
		private void HandleNewRound() {
			if (ShouldTrackGeneralStatsForThisBattle() && TryGetCurrentDomain(out var stats)) {
				stats.ReportNewRound();
			}
		}

		/// <summary>
		/// Failed casts are ignored; the team whose turn it is (Teams.Current) is taken as the
		/// caster.
		/// </summary>
		private void HandleSpellCasted(SpellCastResponse response) {
			if (response.Success && ShouldTrackStatsForCurrentTeam(_battleFacade) && TryGetCurrentDomain(out var stats)) {
				stats.ReportCasting(response.Identifier);
			}
		}

		/// <summary>
		/// Damage to map entities and to troops that no longer resolve is skipped; otherwise the
		/// same payload feeds both damage and kill tracking.
		/// </summary>
		private void HandleDamage(BattleFacade.OnDamagePayload payload) {
			if (payload.TargetIsMapEntity)
				return;
			
			var damagedTroop = _battleFacade.Troops.Get(payload.Result.StateId);
			if (damagedTroop == null)
				return;
			
			HandleDamageDealt(damagedTroop, payload);
			HandleKills(damagedTroop, payload);
		}

		private void HandleDamageDealt(Battle.IBattleTroopState damagedTroop, BattleFacade.OnDamagePayload payload) {
			int damageDone = payload.Result.Damage;
			if (damageDone <= 0)
				return;
			
			if (!TryGetCurrentDomain(out var stats))
				return;
			
			// Damage counts only if the side opposing the damaged troop is tracked; e.g. a hit on
			// an attacking-team troop requires the defending team to be tracked. A resolved
			// attacker must also be tracked, while a null attacker passes.
			if (damagedTroop.TeamId == _battleFacade.Teams.AttackingTeam.Id) {
				if (!ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.DefendingTeam.Id))
					return;
			}
			else {
				if (!ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.AttackingTeam.Id))
					return;
			}

			var attacker = _battleFacade.Troops.Get(payload.AttackerId);
			if (attacker != null && !ShouldTrackStatsForTeam(_battleFacade, attacker.TeamId))
				return;
				
			switch (payload.Result.Type) {
				// Standard combat types
				case Battle.DamageType.Melee: stats.ReportMeleeDamageDealt(damageDone); break;
				case Battle.DamageType.Ranged: stats.ReportRangedDamageDealt(damageDone); break;
				// Spell damage additionally requires the team whose turn it is to be tracked.
				case Battle.DamageType.Spell:
					if (ShouldTrackStatsForCurrentTeam(_battleFacade))
						stats.ReportSpellDamageDealt(damageDone);
					break;
				// Bacteria damage counts as spell damage only for a non-negative type listed in
				// SpecialCaseDamageSpell and only when the current team is tracked. Other damage
				// types report nothing.
				case Battle.DamageType.Bacteria:
					if (payload.BacteriaType >= 0 && SpecialCaseDamageSpell((BacteriaTypes)payload.BacteriaType) &&
					    ShouldTrackStatsForCurrentTeam(_battleFacade))
					    stats.ReportSpellDamageDealt(damageDone);
					break;
			}
		}

		/// <summary>
		/// The tracked side that owned the dead troop reports losses along with the killer's troop
		/// reference, which is null when the attacker doesn't resolve. The tracked opposing side
		/// reports kills; if both sides are local, both are reported.
		/// </summary>
		private void HandleKills(Battle.IBattleTroopState troop, BattleFacade.OnDamagePayload payload) {
			int numKills = payload.Result.Kills;
			if (numKills <= 0)
				return;
			
			if (!TryGetCurrentDomain(out var stats))
				return;
			
			bool isAttackingTeamUnitDied = troop.TeamId == _battleFacade.Teams.AttackingTeam.Id;
			TroopReference? killer = _battleFacade.Troops.Get(payload.AttackerId)?.Reference;

			if (isAttackingTeamUnitDied) {
				if (ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.AttackingTeam.Id))
					stats.ReportUnitsLost(numKills, killer);
				if (ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.DefendingTeam.Id))
					stats.ReportUnitsKilled(numKills);
			}
			else {
				if (ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.AttackingTeam.Id))
					stats.ReportUnitsKilled(numKills);
				if (ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.DefendingTeam.Id))
					stats.ReportUnitsLost(numKills, killer);
			}
		}

		private bool ShouldTrackGeneralStatsForThisBattle() => ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.AttackingTeam.Id)
			                                                       || ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.DefendingTeam.Id);
		public static bool ShouldTrackStatsForCurrentTeam(IClientBattleFacade battleFacade) => ShouldTrackStatsForTeam(battleFacade, battleFacade.Teams.Current.Id);
		/// <summary>
		/// All four conditions must hold: not a quick battle, not started from the editor, a human
		/// player, and local to this client.
		/// </summary>
		public static bool ShouldTrackStatsForTeam(IClientBattleFacade battleFacade, int teamId) => !battleFacade.IsQuickBattle
		                                                                                            && !_runningFromMapEditor
		                                                                                            && battleFacade.Teams.Get(teamId).IsHumanPlayer()
		                                                                                            && battleFacade.Teams.GetIsLocal(teamId);
		private bool TryGetCurrentDomain(out PlayerStatsDomain domain) {
			AdventureGameMode mode = AdventureGameMode.Skirmish;
			if (_adventureFacade?.Level?.StartInfo != null)
				mode = _adventureFacade.Level.StartInfo.Mode;

			if (_playerStatsWriter?.Stats != null) {
				return _playerStatsWriter.Stats.TryGetDomain(mode, out domain);
			}
			
			domain = null;
			return false;
		}

		/// <summary>
		/// Lists the bacteria types whose damage is reported as spell damage; every other type
		/// returns false.
		/// </summary>
		public static bool SpecialCaseDamageSpell(BacteriaTypes bacteriaType) {
			switch (bacteriaType) {
				case BacteriaTypes.SpellDamage1:
				case BacteriaTypes.SpellDamage2a:
				case BacteriaTypes.SpellDamage2b:
				case BacteriaTypes.Spell_DamageAndDrain:
				case BacteriaTypes.Spell_DamageAndDrain2:
				case BacteriaTypes.Spell_DamageAndDrain3:
				case BacteriaTypes.Spell_DamageAndDrain_1:
				case BacteriaTypes.Spell_DamageAndDrain_2:
				case BacteriaTypes.Spell_DamageAndDrain_3:
				case BacteriaTypes.Scorched4x4_2:
				case BacteriaTypes.Firebreath2x2:
				case BacteriaTypes.ManaLeechStrong:
					return true;
				default:
					return false;
			}
		}
	}
}
