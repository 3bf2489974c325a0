/*
 * Builds and caches, per acting battle troop id, the view of the battle that troop AI reasons
 * over: allies, enemies, attackable enemies, its role, its team's aggressor entry and the targets
 * chosen for its team. Target choices and roles are read from blackboard objects, and for each
 * team target three attacker-to-target paths are computed. When cached entries are invalidated is
 * left to the policies passed to the base class.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using JetBrains.Annotations;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class BattleTargetDecisionInput : AbstractDecisionInputCache<int, BattleTargetDecisionInput.Data>
    {
        [Inject]
        private ICommonBattleFacade _battleFacade = null!;

        public BattleTargetDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }

        protected override Data Create(int actingBattleTroopId)
        {
            var troop = _battleFacade.Troops.Get(actingBattleTroopId);
            // Keeps only target entries from the acting troop's team whose target is still alive.
            var enemyTargetData = Blackboard.GetObjects<SelectedTargetBlackboardObject>()
                .Where(x=>x.AttackingTroopTeamId == troop.TeamId && _battleFacade.Troops.Get(x.TargetTroopId).GetIsAlive())
                .Select(x =>
                {
                    var attacker = _battleFacade.Troops.Get(x.AttackingTroopId);
                    var target = _battleFacade.Troops.Get(x.TargetTroopId);
                    // Three paths are kept: the Default path type, the Static path type, and a
                    // custom Default-based context with ForbidAttackableMapEntities off, so
                    // attackable map entities do not block it.
                    var normalPath = _battleFacade.Level.PointsInPath(attacker, attacker.Position, target.Position, BattlePathType.Default);
                    var onlyStaticPath = _battleFacade.Level.PointsInPath(attacker, attacker.Position, target.Position, BattlePathType.Static);
                    var customPathfinderContext = BattlePathfinder.CreateContext(BattlePathType.Default);
                    customPathfinderContext.ForbidAttackableMapEntities = false;

                    var ignoringAttackableEntitiesPath = _battleFacade.Level.PointsInPath(attacker, attacker.Position, target.Position, BattlePathType.Custom, customPathfinderContext);

                    return new Data.SelectedTargetInfo
                    {
                        Attacker = attacker,
                        Target = target,
                        OnlyStaticPath = onlyStaticPath,
                        IgnoringAttackableEntitiesPath = ignoringAttackableEntitiesPath,
                        NormalPath = normalPath
                    };
                });
            
            // A troop with no role entry falls back to TroopRole.Default.
            var troopRole = Blackboard.GetObjects<SelectedTroopRoleBlackboardObject>()
                .FirstOrDefault(x => x.TroopId == troop.Id)?.TroopRole ?? TroopRole.Default;

            return new Data
            {
                AllAlliesOf = _battleFacade.Troops.GetAllAlliesOf(troop),
                AllEnemiesOf = _battleFacade.Troops.GetAllEnemiesOf(troop.TeamId),
                AllAttackableEnemies = _battleFacade.Level.AllAttackableEnemies(troop, false),
                AllTargetEnemiesInTeam = enemyTargetData,
                LongTermTargetEnemy =
                    enemyTargetData.FirstOrDefault(x => x.Attacker == troop),
                TroopRole = troopRole,
                AggressorData = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(x=>x.TeamId==troop.TeamId)
            };
        }

        public class Data
        {
            public IEnumerable<IBattleTroopState> AllAlliesOf {get;set;}
            public IEnumerable<IBattleTroopState> AllEnemiesOf {get;set;}
            public SelectedTargetInfo? LongTermTargetEnemy {get;set;}
            public TroopRole TroopRole {get;set;}
            public IEnumerable<SelectedTargetInfo> AllTargetEnemiesInTeam { get; set; }
            public IsAggressorBlackboardObject? AggressorData { get; set; }
            public IEnumerable<IBattleTroopState> AllAttackableEnemies { get; set; }
            
            public class SelectedTargetInfo
            {
                public IBattleTroopState Attacker;
                public IBattleTroopState Target;
                public PathNode[] OnlyStaticPath;
                public PathNode[] IgnoringAttackableEntitiesPath;
                public PathNode[] NormalPath;
            }
        }
    }
}
