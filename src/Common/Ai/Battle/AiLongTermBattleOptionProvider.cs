/*
 * Builds the battle AI's candidate decisions for a commander's team: long-term target choices for
 * individual troops, plus one short-term option for the troop whose turn it is. GetOptions
 * produces options only when the blackboard holds both an aggressor object and a siege-defender
 * object for the team. All blackboard reads and removals go through the blackboard given to
 * Configure, which must be called first. Whether a troop is offered targets depends on its reach,
 * the team's aggression, its role and how recently its current target was chosen. Options are
 * taken from the AI pool and reinitialized before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine.Serialization;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
	public class AiLongTermBattleOptionProvider : IAiOptionProvider<ICommanderState>, IKnowledgeSource
	{
		[Serializable]
		public class Settings
		{
			[FormerlySerializedAs("SelectTargetOption")]
			public EditableConsiderationProvider selectTargetConsiderationProvider;
		}

		[Inject] private IAiPool _aiPool;
		[Inject] private readonly ICommonBattleFacade _battleFacade;

		readonly Settings _settings;
		/// <summary>
		/// With 1, a target chosen in the current round is kept, and from the next round on the
		/// troop is offered targets again.
		/// </summary>
		const int _roundsBetweenLongTermTargetReevaluation = 1;

		/// <summary>
		/// This list is reused on every call and is itself the returned sequence, so the next
		/// GetOptions call clears it.
		/// </summary>
		readonly List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();

		public bool IsEnabled { get; } = true;

		public AiLongTermBattleOptionProvider(Settings settings)
		{
			_settings = settings;
		}

		public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ICommanderState commander)
		{
			_options.Clear();
			// If either object is missing, the result is empty, and even the short-term option is
			// left out.
			if(IsAggressorSet(commander) && IsSiegeDefenderSet(commander))
			{
				CreateTargetSelect(commander, _options);
				CreateShortTermOption(_options);
			}
			return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
		}

		void CreateTargetSelect(ICommanderState commander, List<IAiOption<IDecisionInput>> options)
		{
			// For a siege defender, every selected target held by any troop of the team is
			// removed.
			if(!ShouldTeamHaveLongTermTargets(commander))
			{
				ClearLongTermTargetForTeam(commander);
				return;
			}

			var troops = _battleFacade.Troops.GetAliveTroopsForTeam(commander.TeamId);
			foreach (var troop in troops)
			{
				if (!ShouldTroopHaveLongTermTarget(troop))
				{
					ClearLongTermTargetForTroop(troop);
					continue;
				}

				// The troop gets no options but keeps its existing blackboard entry.
				if(!ShouldTroopReevaluateLongTermTarget(troop))
				{
					continue;
				}

				bool foundNotBlockedTargets = false;
				var alliveEnemies = _battleFacade.Troops.GetAllEnemiesOf(troop.TeamId).Where(x => x.GetIsAlive());

				foreach (var enemyTarget in alliveEnemies)
				{
					if (!enemyTarget.GetCanBeAttacked())
						continue;

					var option = _aiPool.Option.Take<TargetSelectReasoningOption>();
					option.Reinitialize(troop, enemyTarget, _settings.selectTargetConsiderationProvider);
					options.Add(option);
					foundNotBlockedTargets = true;
				}

				// If every living enemy is flagged as unattackable, the troop still gets one
				// option per living enemy.
				if(!foundNotBlockedTargets)
				{
					foreach (var enemyTarget in alliveEnemies)
					{
						var option = _aiPool.Option.Take<TargetSelectReasoningOption>();
						option.Reinitialize(troop, enemyTarget, _settings.selectTargetConsiderationProvider);
						options.Add(option);
					}
				}
			}
		}

		void CreateShortTermOption(List<IAiOption<IDecisionInput>> options)
		{
			var reasoningOption = _aiPool.Option.Take<BattleTroopShortTermReasoningOption>();
			reasoningOption.Reinitialize(_battleFacade.Troops.Current);
			options.Add(reasoningOption);
		}

		/// <summary>
		/// Only the object's presence matters; none of its values are read.
		/// </summary>
		bool IsAggressorSet(ICommanderState commander)
		{
			var aggressorBlackboardObject = this.Blackboard
				.GetObjects<IsAggressorBlackboardObject>()
				.FirstOrDefault(o => o.TeamId == commander.TeamId);

			if (aggressorBlackboardObject == null)
				return false;

			return true;
		}

		bool IsSiegeDefenderSet(ICommanderState commander)
		{
			var siegeDefenderBlackboardObject = this.Blackboard
				.GetObjects<IsSiegeDefenderBlackboardObject>()
				.FirstOrDefault(o => o.TeamId == commander.TeamId);

			if (siegeDefenderBlackboardObject == null)
				return false;

			return true;
		}

		/// <summary>
		/// Returns false only on a siege map when the team's object reports IsSiegeDefender;
		/// otherwise, including on non-siege maps, it returns true.
		/// </summary>
		bool ShouldTeamHaveLongTermTargets(ICommanderState commander)
		{
			if (_battleFacade.Level.MapType.IsSiege())
			{
				var siegeDefenderBlackboardObject = this.Blackboard
					.GetObjects<IsSiegeDefenderBlackboardObject>()
					.FirstOrDefault(o => o.TeamId == commander.TeamId);

				if (siegeDefenderBlackboardObject != null && siegeDefenderBlackboardObject.IsSiegeDefender)
				{
					return false;
				}
			}

			return true;
		}

		bool ShouldTroopHaveLongTermTarget(IBattleTroopState troop)
		{
			if(CanReachEnemyUnit(troop))
			{
				return false;
			}

			var aggressorBlackboardObject = this.Blackboard
				.GetObjects<IsAggressorBlackboardObject>()
				.FirstOrDefault(o => o.TeamId == troop.TeamId);
			// Under low aggression, troops in Harass, Assault, Tank or Protect roles get no
			// long-term target. Others get one only if an enemy melee unit threatens an ally in
			// one of those roles.
			if (aggressorBlackboardObject.LowAggression)
			{
				var selectedRoleBlackboard = this.Blackboard.GetObjects<SelectedTroopRoleBlackboardObject>().FirstOrDefault(o => o.TroopId == troop.Id);
				var selectedRole = selectedRoleBlackboard.TroopRole;
				switch (selectedRole)
				{
					case TroopRole.Harass:
					case TroopRole.Assault:
					case TroopRole.Tank:
					case TroopRole.Protect:
						return false;
				}

				if (!CanEnemyMeleeUnitReachFriendlyUnitInNeedOfProtection(troop))
				{
					return false;
				}
			}

			return true;
		}

		bool CanReachEnemyUnit(IBattleTroopState troop)
		{
			bool canReachEnemy = false;
			// A ranged troop with no enemy in ranged attack range falls through to the melee check
			// below.
			if(troop.GetIsRanged())
			{
				canReachEnemy = _battleFacade.Level.AllEnemiesWithinRangedAttackRange(troop).Any();
			}
			if(!canReachEnemy)
			{
				List<IBattleTroopState> enemiesWithinMeleeReach = _battleFacade.Level.AllEnemiesWithinMeleeReach(troop);
				List<IBattleTroopState> enemiesWithinMeleeReachThatCanRetaliate = new List<IBattleTroopState>();
				// Collects enemies in melee reach that can retaliate and also carry Dread.
				foreach(var enemy in _battleFacade.Level.AllEnemiesWithinMeleeReach(troop))
				{
					if(enemy.GetCanRetaliate())
					{
						var status = enemy.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.Dread);
						if(status)
						{
							enemiesWithinMeleeReachThatCanRetaliate.Add(enemy);
						}
					}
				}
				// Any enemy in reach outside that set counts as reachable. With no enemy in reach,
				// both counts are 0, so this is false and the loop below has nothing to check.
				if(enemiesWithinMeleeReach.Count > enemiesWithinMeleeReachThatCanRetaliate.Count)
				{
					canReachEnemy = true;
				}
				else
				{
					foreach(var enemy in enemiesWithinMeleeReachThatCanRetaliate)
					{
						var attackPreview = _battleFacade.Troops.GetAttackPreview(
							enemy,
							troop,
							DamageType.Melee,
							enemy.Stats.Size,
							troop.Stats.Size);
						// Worst-case retaliation at full stack sizes must leave at least one unit.
						// For example, size 10 with at most 7 killed leaves 3, which counts, while
						// at most 10 killed leaves 0, which does not.
						if(troop.Stats.Size - attackPreview.KillRange.max > 0)
						{
							canReachEnemy = true;
							break;
						}
					}
				}
			}

			return canReachEnemy;
		}

		/// <summary>
		/// Works from the enemy side: the units a non-ranged enemy can reach are the troop's
		/// allies. One reachable ally in any of the four roles gives true.
		/// </summary>
		bool CanEnemyMeleeUnitReachFriendlyUnitInNeedOfProtection(IBattleTroopState troop)
		{
			var enemyMeleeUnits = _battleFacade.Troops.GetAllEnemiesOf(troop.TeamId)
				.Where(x => !x.GetIsRanged())
				.ToList();
			foreach (var enemyUnit in enemyMeleeUnits)
			{
				var enemiesWithinMeleeReach = _battleFacade.Level.AllEnemiesWithinMeleeReach(enemyUnit).ToList();
				foreach (var enemyTarget in enemiesWithinMeleeReach)
				{
					var selectedRoleBlackboard = this.Blackboard.GetObjects<SelectedTroopRoleBlackboardObject>().FirstOrDefault(o => o.TroopId == enemyTarget.Id);
					var role = selectedRoleBlackboard.TroopRole;
					switch (role)
					{
						case TroopRole.Harass:
						case TroopRole.Assault:
						case TroopRole.Tank:
						case TroopRole.Protect:
							return true;
					}
				}
			}
			return false;
		}

		bool ShouldTroopReevaluateLongTermTarget(IBattleTroopState troop)
		{
			var existingBlackboard = this.Blackboard
				.GetObjects<SelectedTargetBlackboardObject>()
				.FirstOrDefault(bo => bo.AttackingTroopId == troop.Id);
			if (existingBlackboard != null && _battleFacade.Troops.Get(existingBlackboard.TargetTroopId).GetIsAlive())
			{
				// For example, a target chosen in round 3 gives 3 - 3 = 0 < 1 in round 3, so it is
				// kept. In round 4 the difference is 1 and the troop reevaluates. A missing entry
				// or a dead target always leads to reevaluation.
				if (_battleFacade.Queue.CurrentRound - existingBlackboard.RoundOfDecision < _roundsBetweenLongTermTargetReevaluation)
				{
					return false;
				}
			}

			return true;
		}

		void ClearLongTermTargetForTeam(ICommanderState commander)
		{
			this.Blackboard
				.GetObjects<SelectedTargetBlackboardObject>()
				.Where(o => o.AttackingTroopTeamId == commander.TeamId)
				.ForEach(o => { this.Blackboard.RemoveObject(o); });
		}

		void ClearLongTermTargetForTroop(IBattleTroopState troop)
		{
			this.Blackboard
				.GetObjects<SelectedTargetBlackboardObject>()
				.Where(o => o.AttackingTroopId == troop.Id)
				.ForEach(o => { this.Blackboard.RemoveObject(o); });
		}

		private IBlackboard Blackboard { get; set; }

		/// <summary>
		/// Sets the blackboard used by every query and removal in this class.
		/// </summary>
		public void Configure(IBlackboard blackboard)
		{
			this.Blackboard = blackboard;
		}
	}
}
