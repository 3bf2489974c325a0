/*
 * Records on the blackboard whether a team has effectively lost the battle, as one
 * HasLostBlackboardObject stamped with the current round. Execute first removes that team's
 * earlier object and then adds a fresh one, so this option keeps at most one object per team. A
 * team can only be judged lost when its commander's essence wallet is always empty; then a weak
 * army ratio or magic-immune enemies that cannot be reached decide. Reinitialize must supply the
 * team and commander before Execute, and Reset clears them.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Battle;
using Fennelia.UtilityAI;
using JetBrains.Annotations;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class HasLostReasoningOption : PoolableBattleOption, IReinitializable<ITeamState, ICommanderState>
    {
        [Inject] private ICommonBattleFacade _battleFacade;
        [Inject] private readonly IThreatLevelUtility _threatLevelUtility; 
        [Inject] private IPlatformNameManager _platformNameManager;

        private ITeamState _team;
        private ICommanderState _commander;
        
        public sealed override Fennelia.Utilities.Async Execute()
        {
            RemoveExistingBlackboardObjects();
            AddBlackboardObject();
            return Fennelia.Utilities.Async.MakePrecompleted();
        }
        
        private void AddBlackboardObject()
        {
            bool hasLost = false;

            // A commander with essence can still fight with magic, so the flag stays false and no
            // army comparison is made.
            if (_commander.EssenceWallet.AlwaysEmpty)
            {
                // Check relative worth of both armies.
                float forceModifier = 1f;
                
                var teamThreatLevel = _threatLevelUtility.GetArmyValue(_battleFacade.Troops.GetAliveTroopsForTeam(_team.Id), forceModifier);
                var opponentThreatLevel = _threatLevelUtility.GetArmyValue(_battleFacade.Troops.GetAliveTroopsForTeam(_battleFacade.Commanders.Opponent.TeamId), forceModifier);
                
                // Example: alive army values 200 against 1000 give 0.2, which is at most 0.25, so
                // the team is marked as lost.
                if (teamThreatLevel / opponentThreatLevel <= 0.25f || HasNoWayToAttack())
                {
                    hasLost = true;
                }
            }
            
            Blackboard.AddObject(new HasLostBlackboardObject(_team.Id, hasLost, _battleFacade.Queue.CurrentRound));
        }

        /// <summary>
        /// Detect if there is any immune to magic enemy and everyone else is surrounded.
        /// </summary>
        private bool HasNoWayToAttack()
        {
            // Only enemies carrying an ImmunityToMagic bacteria are relevant; if there are none,
            // magic can still reach every enemy.
            var enemies = _battleFacade.Troops.GetAllEnemiesOf(_team.Id);
            var enemiesImmuneToMagic = new List<IBattleTroopState>();
            foreach (var enemy in enemies)
            {
                if (enemy.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.ImmunityToMagic))
                {
                    enemiesImmuneToMagic.Add(enemy);
                }
            }

            if (!enemiesImmuneToMagic.Any())
            {
                return false;
            }
            
            var allies = _battleFacade.Troops.GetAllAlliesOf(_team.Id);
            // Counts allies standing next to at least one magic-immune enemy through a traversable
            // neighbour link.
            int alliesWithoutTraversableNeighbors = 0;
            foreach (var ally in allies)
            {
                bool isNeighborToEnemyImmuneToMagic = false;
                foreach (var enemy in enemiesImmuneToMagic)
                {
                    if (_battleFacade.Level.AreTraversableNeighbors(ally.Position, enemy.Position))
                    {
                        isNeighborToEnemyImmuneToMagic = true;
                        break;
                    }
                }
                // Non-neighbor ranged units can attack no matter what
                if (isNeighborToEnemyImmuneToMagic)
                {
                    alliesWithoutTraversableNeighbors++;
                }
                else if (ally.GetIsRanged())
                {
                    return false;
                }
            }

            // With no allies at all the count is 0, which equals the empty ally count, so the
            // result is true whenever immune enemies exist.
            if (alliesWithoutTraversableNeighbors == allies.Count())
            {
                // Any non-ranged ally can't move towards immune-to-magic enemies.
                return true;
            }

            // This check is reached only when some ally is neither adjacent to an immune enemy nor
            // ranged.
            if (enemiesImmuneToMagic.Count == enemies.Count())
            {
                // All the enemies have immunity to magic.
                return true;
            }

            return false;
        }
        
        private void RemoveExistingBlackboardObjects()
        {
            // Only this team's objects are removed; flags written for other teams stay on the
            // blackboard.
            Blackboard.GetObjects<HasLostBlackboardObject>()
                .Where(o => o.TeamId == _team.Id)
                .ForEach(o => Blackboard.RemoveObject(o));
        }

        public void Reinitialize(ITeamState team, ICommanderState commander)
        {
            _team = team;
            _commander = commander;
        }

        public override void Reset()
        {
            base.Reset();
            _team = null;
            _commander = null;
        }

        protected sealed override void InitConsiderations()
        {
            Consider("Always", _ =>
            {
                // Fixed score 100, so this option is always eligible to run.
                var calc = EditableOptionUtilities.TakeCalculation(AiPool, 40);
                calc.Score = 100;
                return calc;
            });
        }

        public override int TeamId => _team.Id;

        public override string Name => $"Re-evaluate if {_platformNameManager.GetName(_team)} has lost the battle";

        public override byte Icon => AiDebuggerIcon.strategic;
    }
}
