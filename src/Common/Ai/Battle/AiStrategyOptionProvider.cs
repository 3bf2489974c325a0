/*
 * Builds a commander's strategy options in stages and writes team and troop decisions to a shared
 * blackboard. GetOptions clears a reused list and may add a has-lost option. It moves to the
 * aggressor/defender stage only while a current has-lost entry for the team exists. It moves to
 * the siege-defender stage only while a current aggressor entry exists, and it assigns troop roles
 * only once a siege-defender entry exists. Each decision is stamped with its round and is redone
 * once the matching reevaluation constant's number of rounds has passed. Configure must supply the
 * blackboard before GetOptions, because every stage reads it.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle {
    public class AiStrategyOptionProvider : IAiOptionProvider<ICommanderState>, IKnowledgeSource {

        /// <summary>
        /// With a value of 1, a decision made in round 4 counts as current only during round 4; in
        /// round 5, 5 - 4 = 1 reaches the threshold and it is redone.
        /// </summary>
        const int _roundsBetweenHasLostReevaluation = 1;
        const int _roundsBetweenAggressorDefenderReevaluation = 1;
        const int _roundsBetweenTroopRoleReevaluation = 1;

        /// <summary>
        /// Cleared at the start of each GetOptions call and refilled, so the same instance is
        /// handed out every time.
        /// </summary>
        readonly List<IAiOption<IDecisionInput>> _options = new();

        public bool IsEnabled { get; } = true;

        [Inject] IAiPool _aiPool;
        [Inject] readonly ICommonBattleFacade _battleFacade;
        [Inject] readonly ITroopAbilityUtility _troopAbilityUtility;
        IBlackboard Blackboard { get; set; }

        /// <summary>
        /// The stages form a chain: in a round where a team's has-lost decision is redone, the
        /// check right after it sees no current entry, and the later stages wait for a following
        /// call.
        /// </summary>
        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ICommanderState commander) {
            _options.Clear();
            CreateHasLostOption(commander, _options);

            if (IsHasLostSet(commander)) {
                CreateAggressorDefenderOption(commander, _options);

                if (IsAggressorSet(commander)) {
                    CreateSiegeDefenderOption(commander, _options);

                    if (IsSiegeDefenderSet(commander)) {
                        SelectTroopRoles(commander);
                    }
                }
            }

            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
        }

        /// <summary>
        /// Adds a has-lost option for the commander's team only when there is no has-lost entry
        /// yet, or the entry is old enough to be redone.
        /// </summary>
        void CreateHasLostOption(ICommanderState commander, List<IAiOption<IDecisionInput>> options) {
            if (!ShouldReevaluateHasLost(commander)) {
                return;
            }

            HasLostReasoningOption option = _aiPool.Option.Take<HasLostReasoningOption>();
            option.Reinitialize(_battleFacade.Teams.Get(commander.TeamId), commander);
            options.Add(option);
        }

        /// <summary>
        /// The option is given both the attacking and the defending team, whichever side the
        /// commander is on.
        /// </summary>
        void CreateAggressorDefenderOption(ICommanderState commander, List<IAiOption<IDecisionInput>> options) {
            if (!ShouldReevaluateAggressorDefender(commander)) {
                return;
            }

            ReevaluateAggressorDefenderReasoningOption option = _aiPool.Option.Take<ReevaluateAggressorDefenderReasoningOption>();
            option.Reinitialize(_battleFacade.Teams.AttackingTeam, _battleFacade.Teams.DefendingTeam);
            options.Add(option);
        }

        void CreateSiegeDefenderOption(ICommanderState commander, List<IAiOption<IDecisionInput>> options) {
            bool isSiege = _battleFacade.Level.MapType.IsSiege();
            // The branch is taken when the battle is not a siege or the commander is not the
            // defending team. Such teams get a fixed "not siege defender" entry without reasoning,
            // and once that entry exists it is left in place.
            if (isSiege && commander.TeamId != _battleFacade.Teams.DefendingTeam.Id || !isSiege) {
                IsSiegeDefenderBlackboardObject alreadyDefender = Blackboard.GetObjects<IsSiegeDefenderBlackboardObject>()
                    .FirstOrDefault(o => o.TeamId == commander.TeamId);
                if (alreadyDefender != null) {
                    return; // Already added it
                }
                Blackboard.AddObject(new IsSiegeDefenderBlackboardObject(commander.TeamId, false, _battleFacade.Queue.CurrentRound));
                return;
            }

            // Only the siege defender reaches this point, and it gets a reasoning option instead
            // of a direct blackboard entry.
            SiegeDefenderReasoningOption option = _aiPool.Option.Take<SiegeDefenderReasoningOption>();
            option.Reinitialize(_battleFacade.Teams.DefendingTeam);
            options.Add(option);
        }

        void SelectTroopRoles(ICommanderState commander) {
            IEnumerable<IBattleTroopState> troops = _battleFacade.Troops.GetAliveTroopsForTeam(commander.TeamId);

            // Strikers and supporters start out allowed when the essence wallet is not always
            // empty. Otherwise they become allowed only if the team also has a troop that is
            // neither a striker nor a supporter.
            bool allowStrikerAndSupporter = !commander.EssenceWallet.AlwaysEmpty;
            bool allowProtectors = false;
            // The loop stops at the first troop that turns the flag on, so protectors are allowed
            // only if a ranged troop is seen before that point or, when no break happens, anywhere
            // in the team.
            foreach (IBattleTroopState troop in troops) {
                if (!allowProtectors) {
                    allowProtectors = troop.GetIsRanged();
                }
                if (!allowStrikerAndSupporter && !IsStriker(troop) && !IsSupporter(troop)) {
                    allowStrikerAndSupporter = true;
                    break;
                }
            }

            // Asks for the alive troops again and reassigns roles only to those whose entry is
            // missing, old, or no longer allowed.
            foreach (IBattleTroopState troop in _battleFacade.Troops.GetAliveTroopsForTeam(commander.TeamId)) {
                if (!ShouldTroopReevaluateRole(troop, allowStrikerAndSupporter, allowProtectors)) {
                    continue;
                }
                // Every old role entry for the troop is removed before the new one is added, so
                // each troop keeps at most one entry, which ShouldTroopReevaluateRole reads with
                // FirstOrDefault.
                Blackboard.GetObjects<SelectedTroopRoleBlackboardObject>()
                    .Where(o => o.TroopId == troop.Id)
                    .ForEach(o => Blackboard.RemoveObject(o));
                TroopRole role = CalcTroopRole(troop, allowStrikerAndSupporter, allowProtectors);
                Blackboard.AddObject(new SelectedTroopRoleBlackboardObject(troop.Id, troop.TeamId, role, _battleFacade.Queue.CurrentRound));
            }
        }

        // Continue?

        bool IsHasLostSet(ICommanderState commander) {
            return !ShouldReevaluateHasLost(commander);
        }

        bool IsAggressorSet(ICommanderState commander) {
            return !ShouldReevaluateAggressorDefender(commander);
        }

        /// <summary>
        /// Presence alone counts here; unlike the other two decisions, this one has no age check.
        /// </summary>
        bool IsSiegeDefenderSet(ICommanderState commander) {
            IsSiegeDefenderBlackboardObject siegeDefenderBO = Blackboard.GetObjects<IsSiegeDefenderBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == commander.TeamId);
            return siegeDefenderBO != null;
        }

        // Should reevaluate?

        bool ShouldReevaluateHasLost(ICommanderState commander) {
            HasLostBlackboardObject hasLostBO = Blackboard.GetObjects<HasLostBlackboardObject>().FirstOrDefault(o => o.TeamId == commander.TeamId);
            return hasLostBO == null || _battleFacade.Queue.CurrentRound - hasLostBO.RoundOfDecision >= _roundsBetweenHasLostReevaluation;
        }

        bool ShouldReevaluateAggressorDefender(ICommanderState commander) {
            IsAggressorBlackboardObject isAggressorBO = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == commander.TeamId);
            return isAggressorBO == null || _battleFacade.Queue.CurrentRound - isAggressorBO.RoundOfDecision >= _roundsBetweenAggressorDefenderReevaluation;
        }

        /// <summary>
        /// A role that is still current is redone anyway when the flags now forbid it, for example
        /// a Protector after the team has lost its ranged troops.
        /// </summary>
        bool ShouldTroopReevaluateRole(IBattleTroopState troop, bool allowStrikerAndSupporter, bool allowProtectors) {
            SelectedTroopRoleBlackboardObject selectedTroopRouleBO = Blackboard.GetObjects<SelectedTroopRoleBlackboardObject>()
                .FirstOrDefault(bo => bo.TroopId == troop.Id);

            if (selectedTroopRouleBO == null || _battleFacade.Queue.CurrentRound - selectedTroopRouleBO.RoundOfDecision >= _roundsBetweenTroopRoleReevaluation) {
                return true;
            }
            if (!allowStrikerAndSupporter && selectedTroopRouleBO.TroopRole is TroopRole.Striker or TroopRole.Supporter) {
                return true;
            }
            if (!allowProtectors && selectedTroopRouleBO.TroopRole is TroopRole.Protector) {
                return true;
            }
            return false;
        }

        // Troop role calculations

        TroopRole CalcTroopRole(IBattleTroopState troop, bool allowStrikerAndSupporter, bool allowProtectors) {
            TroopRole troopRole = TroopRole.Default;
            IsSiegeDefenderBlackboardObject siegeDefenderBO = Blackboard.GetObjects<IsSiegeDefenderBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == troop.TeamId);
            IsAggressorBlackboardObject isAggressorBO = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == troop.TeamId);
            if (siegeDefenderBO == null || isAggressorBO == null) {
                return troopRole;
            }

            // True when at least one ally of the troop is not ranged.
            bool haveAllies = _battleFacade.Troops.GetAllAlliesOf(troop).Any(x => !x.GetIsRanged());

            if (troop.GetIsRanged()) {
                troopRole = isAggressorBO.VeryLowAggression ? TroopRole.Default : TroopRole.Archer;

                if (isAggressorBO.IsAggressor && !haveAllies) {
                    troopRole = TroopRole.Charger;
                }
            } else if (IsSupporter(troop)) {
                troopRole = TroopRole.Supporter;
                if (!allowStrikerAndSupporter || isAggressorBO.VeryHighAggression) {
                    troopRole = TroopRole.Charger;
                }
            } else if (IsStriker(troop)) {
                troopRole = TroopRole.Striker;
                if (!allowStrikerAndSupporter || isAggressorBO.VeryHighAggression) {
                    troopRole = TroopRole.Charger;
                }
            } else if (isAggressorBO.HighAggression) {
                troopRole = TroopRole.Charger;
            } else if (isAggressorBO.LowAggression & allowProtectors) {
                troopRole = TroopRole.Protector;
            }
            return troopRole;
        }

        /// <summary>
        /// A troop is a supporter when its ability type counts as support and its total health is
        /// at most 135. For example, size 3, max health 40 and current health 30 give 30 + 2 × 40 =
        /// 110, so it qualifies.
        /// </summary>
        bool IsSupporter(IBattleTroopState troop) {
            ITroopAbilityDefinition troopAbility = _troopAbilityUtility.GetAbilityDefinition(troop.Id);
            TroopAbilityType abilityType = (TroopAbilityType) troopAbility.Id;
            if (!abilityType.IsSupport()) {
                return false;
            }

            const int maxHealthThreshold = 135;
            int troopHealth = CalcTotalHealth(troop);
            if (troopHealth > maxHealthThreshold) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A troop is a striker when its max health is at most 50, its minimum damage is at least
        /// 3, and minimum damage divided by max health is at least 0.35. A ratio below 0.7 also
        /// requires total health of at most 250. For example, max health 20 and minimum damage 8
        /// give a ratio of 0.4, so size 10 with 20 health passes (200), while size 15 fails (300).
        /// </summary>
        bool IsStriker(IBattleTroopState troop) {
            int maxHealth = troop.Stats.MaxHealth.GetValue();
            const int maxHealthThreshold = 50;
            if (maxHealth > maxHealthThreshold) {
                return false;
            }

            int minDamageValue = troop.Stats.Damage.GetValue().min;
            const int minDamageThreshold = 3;
            if (minDamageValue < minDamageThreshold) {
                return false;
            }

            float damageRatio = (float) minDamageValue / maxHealth;
            const float damageRatioThreshold = 0.35f;
            if (damageRatio < damageRatioThreshold) {
                return false;
            }

            const float armoredThreshold = 0.7f;
            const int armoredHealthThreshold = 250;
            if (damageRatio < armoredThreshold && CalcTotalHealth(troop) > armoredHealthThreshold) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Current health plus full max health for each of the other Size - 1 members, so a size 1
        /// troop counts only its current health.
        /// </summary>
        int CalcTotalHealth(IBattleTroopState troop) {
            return troop.CurrentHealth + (troop.Stats.Size - 1) * troop.Stats.MaxHealth.GetValue();
        }

        /// <summary>
        /// Sets the blackboard that every stage of GetOptions reads and writes, so this must be
        /// called before GetOptions.
        /// </summary>
        public void Configure(IBlackboard blackboard) {
            Blackboard = blackboard;
        }
    }
}
