/*
 * Builds a fresh set of achievement trackers for each battle and forwards executed command
 * responses to them until the battle ends. The begin, end and new-turn battle handlers are
 * attached for this object's whole lifetime, while the response handler is attached only when a
 * battle starts with at least one tracker. Battle start clears the list, then builds trackers when
 * the game was not started from the editor and either side's team passes ShouldTrackStatsForTeam.
 * Battle end clears the list and detaches the response handler. Each new turn drops completed
 * trackers and resets the rest.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Trackers.Adventure;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Unlike the adventure trackers, these trackers never outlive one battle: they are rebuilt
    /// from the achievement manager's completion state at every battle start.
    /// </summary>
    public class BattleAchievementsManager : IInitializable, IDisposable
    {
        readonly IGame _game;
        readonly IClientBattleFacade _battleFacade;
        readonly IPlayerStatsReader _playerStats;
        readonly IAchievementManager _achievementManager;
        readonly ICommandProcessor _commandProcessor;

        /// <summary>
        /// Holds trackers for the current battle only; it is emptied at both battle start and
        /// battle over.
        /// </summary>
        List<AbstractAchievementTracker> _trackers;

        /// <summary>
        /// Only stores dependencies and creates the empty list; the battle events are hooked in
        /// Initialize.
        /// </summary>
        [Inject]
        public BattleAchievementsManager(
            IGame game,
            IClientBattleFacade battleFacade,
            IPlayerStatsReader playerStats,
            IAchievementManager achievementManager,
            ICommandProcessor commandProcessor)
        {
            _game = game;
            _battleFacade = battleFacade;
            _playerStats = playerStats;
            _achievementManager = achievementManager;
            _commandProcessor = commandProcessor;
            _trackers = new List<AbstractAchievementTracker>();
        }

        /// <summary>
        /// These three handlers stay attached until Dispose; the response handler is attached per
        /// battle in HandleBeginBattle.
        /// </summary>
        public void Initialize()
        {
            _battleFacade.Commands.OnBeginBattle += HandleBeginBattle;
            _battleFacade.Commands.OnBattleOver += HandleBattleOver;
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;
        }

        /// <summary>
        /// The response handler is removed here as well, because it is still attached if disposal
        /// happens between battle start and battle over.
        /// </summary>
        public void Dispose()
        {
            _battleFacade.Commands.OnBeginBattle -= HandleBeginBattle;
            _battleFacade.Commands.OnBattleOver -= HandleBattleOver;
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
            _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
        }

        void HandleBeginBattle()
        {
            // Clearing before the editor check means no tracker from a previous battle survives,
            // even when this battle tracks nothing.
            _trackers.Clear();

            if (_game.properties.GetStartedFromEditor())
            {
                return;
            }

            // Either side passing is enough; for example, if the attacking team fails the check
            // and the defending team passes, trackers are still built for the whole battle.
            if (BattlePlayerStatsManager.ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.AttackingTeam.Id) ||
                BattlePlayerStatsManager.ShouldTrackStatsForTeam(_battleFacade, _battleFacade.Teams.DefendingTeam.Id))
            {
                // Walks every AchievementName value; adventure-only names get no tracker because
                // TryCreateTracker has no case for them.
                foreach (AchievementName achievement in Enum.GetValues(typeof(AchievementName)))
                {
                    AbstractAchievementTracker tracker;
                    // Completed achievements short-circuit the condition, so no tracker is
                    // constructed for them.
                    if (!_achievementManager.IsCompleted(achievement) && TryCreateTracker(achievement, out tracker))
                    {
                        _trackers.Add(tracker);
                    }
                }
            }

            // The response handler is only attached when there is something to track;
            // HandleBattleOver is where it is removed again.
            if (_trackers.Count > 0)
            {
                _commandProcessor.OnResponseExecuted += HandleResponseExecuted;
            }
        }

        /// <summary>
        /// Ends tracking for the battle; the payload is not read.
        /// </summary>
        void HandleBattleOver(OnBattleOverPayload a)
        {
            _trackers.Clear();
            _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
        }
        
        /// <summary>
        /// Completed trackers are removed before the resets so that they receive no further calls;
        /// the payload is not read.
        /// </summary>
        void HandleNewTurn(OnNewTurnPayload a)
        {
            _trackers.RemoveAll(t => t.IsCompleted);
            _trackers.ForEach(t => t.Reset());
        }

        /// <summary>
        /// Has no game-started check, since it is only attached between battle start and battle
        /// over. The current-team check is done once per response, and each tracker is then
        /// filtered by its own TrackOnOtherPlayersTurns flag.
        /// </summary>
        void HandleResponseExecuted(ICommandResponse response)
        {
            // When this is false, only trackers that set TrackOnOtherPlayersTurns are given the
            // response.
            bool isCurrentTeamLocalAndHuman = BattlePlayerStatsManager.ShouldTrackStatsForCurrentTeam(_battleFacade);

            foreach (AbstractAchievementTracker tracker in _trackers)
            {
                try
                {
                    if (isCurrentTeamLocalAndHuman || tracker.TrackOnOtherPlayersTurns)
                    {
                        tracker.CommandExecuted(response);
                    }
                }
                catch (Exception e)
                {
                    // Logs only the message and carries on, so the remaining trackers still
                    // receive this response.
                    Debug.LogError($"Exception caught for achievement tracker {tracker}: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Maps a battle achievement name to a tracker built with that name and its fixed
        /// parameters; for any name without a case, it sets null and returns false.
        /// </summary>
        bool TryCreateTracker(AchievementName achievement, out AbstractAchievementTracker newTracker)
        {
            switch (achievement)
            {
                case AchievementName.AvalancheArtisan:
                    {
                        // The count arguments here, such as 6 attacks, 5 for SilverTongue with
                        // OratoryOfOpulence, 3 for BurrowUp_3 and 500 for Damage_500, are the only
                        // values that set these trackers' thresholds.
                        newTracker = new AttackCountAchievementTracker(_battleFacade, _achievementManager, AchievementName.AvalancheArtisan, 6);
                        break;
                    }
                case AchievementName.SilverTongue:
                    {
                        newTracker = new SpellSuccessionAchievementTracker(_achievementManager, AchievementName.SilverTongue, 5, SpellTypes.OratoryOfOpulence);
                        break;
                    }
                case AchievementName.NoDice:
                    {
                        newTracker = new BurrowBlockedAchievementTracker(_battleFacade, _achievementManager, AchievementName.NoDice);
                        break;
                    }
                case AchievementName.BurrowUp_3:
                    {
                        newTracker = new BurrowUpAchievementTracker(_battleFacade, _achievementManager, AchievementName.BurrowUp_3, 3);
                        break;
                    }
                case AchievementName.CastEachSpell:
                    {
                        newTracker = new CastEachSpellAchievementTracker(_playerStats, _achievementManager, AchievementName.CastEachSpell);
                        break;
                    }
                case AchievementName.ThickAsThieves:
                    {
                        // The same BacteriaCountAchievementTracker serves ThickAsThieves and
                        // Farming_3, differing in count (10 or 3) and bacteria type.
                        newTracker = new BacteriaCountAchievementTracker(_battleFacade, _achievementManager, AchievementName.ThickAsThieves, 10, BacteriaTypes.DiversionofGarrisonBandits);
                        break;
                    }
                case AchievementName.ElementalistTraining:
                    {
                        // ElementalistTraining and Geomancer share SpellKillsAchievementTracker
                        // with count 3, and each passes its own three bacteria types.
                        newTracker = new SpellKillsAchievementTracker(_battleFacade, _achievementManager, AchievementName.ElementalistTraining, 3, BacteriaTypes.FreezeWind, BacteriaTypes.BlastOfCaustic, BacteriaTypes.ShriekingWind);
                        break;
                    }
                case AchievementName.ComingThrough:
                    {
                        newTracker = new ComingThroughAchievevementTracker(_achievementManager, AchievementName.ComingThrough);
                        break;
                    }
                case AchievementName.Damage_500:
                    {
                        newTracker = new DamageAmountAchievementTracker(_battleFacade, _achievementManager, AchievementName.Damage_500, 500);
                        break;
                    }
                case AchievementName.Deepstrike:
                    {
                        newTracker = new DeepstrikeAchievementTracker(_battleFacade, _achievementManager, AchievementName.Deepstrike);
                        break;
                    }
                case AchievementName.DieByTheBow:
                    {
                        // DieByTheBow and DieByTheSword share one tracker type, separated only by
                        // DamageType.Ranged or DamageType.Melee, while DieByTheStaff has its own
                        // tracker type.
                        newTracker = new DieByTheXAchievementTracker(_battleFacade, _achievementManager, AchievementName.DieByTheBow, DamageType.Ranged);
                        break;
                    }
                case AchievementName.DieByTheStaff:
                    {
                        newTracker = new DieByTheStaffAchievementTracker(_battleFacade, _achievementManager, AchievementName.DieByTheStaff);
                        break;
                    }
                case AchievementName.DieByTheSword:
                    {
                        newTracker = new DieByTheXAchievementTracker(_battleFacade, _achievementManager, AchievementName.DieByTheSword, DamageType.Melee);
                        break;
                    }
                case AchievementName.BlastFromThePast:
                    {
                        // BlastFromThePast and Toxicologist share this tracker type with a count
                        // of 3 and differ in the bacteria type.
                        newTracker = new AttackWithTraitKillCountAchievementTracker(_battleFacade, _achievementManager, AchievementName.BlastFromThePast, BacteriaTypes.oneTooMany, 3);
                        break;
                    }
                case AchievementName.Farming_3:
                    {
                        newTracker = new BacteriaCountAchievementTracker(_battleFacade, _achievementManager, AchievementName.Farming_3, 3, BacteriaTypes.SifterSpores);
                        break;
                    }
                case AchievementName.BlindFury:
                    {
                        // BlindFury and PeacefulCalamity use the same tracker type and differ only
                        // in the flag: true here and false for PeacefulCalamity.
                        newTracker = new BlindFuryAchievementTracker(_battleFacade, _achievementManager, AchievementName.BlindFury, true);
                        break;
                    }
                case AchievementName.PeacefulCalamity:
                    {
                        newTracker = new BlindFuryAchievementTracker(_battleFacade, _achievementManager, AchievementName.PeacefulCalamity, false);
                        break;
                    }
                case AchievementName.Geomancer:
                    {
                        newTracker = new SpellKillsAchievementTracker(_battleFacade, _achievementManager, AchievementName.Geomancer, 3, BacteriaTypes.Shatterknuckle, BacteriaTypes.MethaneFlare, BacteriaTypes.CaveIn);
                        break;
                    }
                case AchievementName.QuickRetaliationDeath:
                    {
                        newTracker = new QuickRetaliationDeathAchievementTracker(_battleFacade, _achievementManager, AchievementName.QuickRetaliationDeath);
                        break;
                    }
                case AchievementName.HaveAGood:
                    {
                        newTracker = new RepelIntoExplosiveFungiAchievementTracker(_battleFacade, _achievementManager, AchievementName.HaveAGood, 3);
                        break;
                    }
                case AchievementName.SorcerousSpree:
                    {
                        newTracker = new SorcerousSpreeAchievementTracker(_achievementManager, AchievementName.SorcerousSpree);
                        break;
                    }
                case AchievementName.SwapIntoPoisonCloud:
                    {
                        newTracker = new SwapIntoPoisonCloudAchievementTracker(_battleFacade, _achievementManager, AchievementName.SwapIntoPoisonCloud);
                        break;
                    }
                case AchievementName.Toxicologist:
                    {
                        newTracker = new AttackWithTraitKillCountAchievementTracker(_battleFacade, _achievementManager, AchievementName.Toxicologist, BacteriaTypes.PollenBlast, 3);
                        break;
                    }
                case AchievementName.TrojanHorse:
                    {
                        newTracker = new TrojanHorseAchievementTracker(_battleFacade, _achievementManager, AchievementName.TrojanHorse);
                        break;
                    }
                case AchievementName.FormationVictory:
                    {
                        newTracker = new WinBattleBeforeEnemyTurnAchievementTracker(_battleFacade, _achievementManager, AchievementName.FormationVictory);
                        break;
                    }
                case AchievementName.MightMakesRight:
                    {
                        newTracker = new WinBattleWithOneUnitLeftAchievementTracker(_battleFacade, _achievementManager, AchievementName.MightMakesRight);
                        break;
                    }
                case AchievementName.Pacifist:
                    {
                        newTracker = new WinBattleWithoutAttackingAchievementTracker(_battleFacade, _achievementManager, AchievementName.Pacifist);
                        break;
                    }
                default:
                    {
                        // Adventure achievements and names without a battle tracker land here and
                        // add nothing for this battle.
                        newTracker = null;
                        break;
                    }
            }

            // Success is decided only by whether a case assigned a tracker.
            return newTracker != null;
        }
    }
}
