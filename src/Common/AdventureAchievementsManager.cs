/*
 * Watches for adventure scenes and forwards executed command responses to achievement trackers
 * while one is loaded. When an adventure scene finishes loading, and the game was not started from
 * the editor, the tracker list is built if it is empty and the turn and response handlers are
 * attached. Loading any other scene detaches those handlers but keeps the trackers. Each response
 * goes to every tracker when a current team is local and human; otherwise only trackers that track
 * other players' turns receive it. Each new turn drops completed trackers and resets the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Trackers.Adventure;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Initialize must run first, because it adds the only scene-load subscription and everything
    /// else starts from that handler; the tracker list lives as long as this object, not a single
    /// scene.
    /// </summary>
    public class AdventureAchievementsManager : IInitializable, IDisposable
    {
        readonly IGame _game;
        readonly IClientAdventureFacade _adventureFacade;
        readonly ISceneLoader _sceneLoader;
        readonly IPlayerStatsReader _playerStats;
        readonly IAchievementManager _achievementManager;
        readonly ICommandProcessor _commandProcessor;
        readonly ICampaignManifest _campaignManifest;
        readonly IWielderLookup _wielderLookup;

        /// <summary>
        /// Holds trackers for achievements that were not completed when the list was built; it is
        /// only filled while empty and only shrinks through the new-turn pruning.
        /// </summary>
        List<AbstractAchievementTracker> _trackers;

        /// <summary>
        /// Only stores dependencies; nothing is subscribed until Initialize, so a constructed but
        /// uninitialized instance tracks nothing.
        /// </summary>
        [Inject]
        public AdventureAchievementsManager(
            IGame game,
            IClientAdventureFacade adventureFacade,
            ISceneLoader sceneLoader,
            IPlayerStatsReader playerStats,
            IAchievementManager achievementManager,
            ICommandProcessor commandProcessor,
            ICampaignManifest campaignManifest,
            IWielderLookup wielderLookup)
        {
            _game = game;
            _adventureFacade = adventureFacade;
            _sceneLoader = sceneLoader;
            _playerStats = playerStats;
            _achievementManager = achievementManager;
            _commandProcessor = commandProcessor;
            _campaignManifest = campaignManifest;
            _wielderLookup = wielderLookup;
            _trackers = new List<AbstractAchievementTracker>();
        }

        /// <summary>
        /// Only the scene hook is attached here; the turn and response handlers are attached per
        /// adventure load in HandleSceneLoadCompleted.
        /// </summary>
        public void Initialize()
        {
            _sceneLoader.OnSceneLoadCompleted += HandleSceneLoadCompleted;
        }

        /// <summary>
        /// The turn and response handlers are removed as well as the scene handler, because they
        /// stay attached for as long as an adventure scene is current.
        /// </summary>
        public void Dispose()
        {
            _sceneLoader.OnSceneLoadCompleted -= HandleSceneLoadCompleted;

            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
        }

        void HandleSceneLoadCompleted()
        {
            // Both conditions must hold to track; an editor-started game or any other scene type
            // falls to the else branch, which detaches the handlers.
            if (_sceneLoader.Current == SceneType.Adventure && !_game.properties.GetStartedFromEditor())
            {
                // Building only when empty keeps existing trackers and their state across
                // adventure loads; for example, if 3 trackers remain from an earlier load they are
                // reused as they are, and the list is rebuilt only after pruning has removed every
                // tracker.
                if (_trackers.Count == 0)
                {
                    // Walks every AchievementName value, including battle ones, which get no
                    // tracker here because TryCreateTracker returns false for names it has no case
                    // for.
                    foreach (AchievementName achievement in Enum.GetValues(typeof(AchievementName)))
                    {
                        AbstractAchievementTracker tracker;
                        // The completion check runs first and short-circuits, so no tracker object
                        // is built for an achievement that is already completed.
                        if (!_achievementManager.IsCompleted(achievement) && TryCreateTracker(achievement, out tracker))
                        {
                            _trackers.Add(tracker);
                        }
                    }
                }

                // With an empty list nothing is subscribed, since there would be no tracker to
                // forward responses to.
                if (_trackers.Count > 0)
                {
                    // Each handler is removed once per unsubscribe. Removing first keeps two loads
                    // with no non-adventure load between them from adding the handler twice.
                    _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
                    _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
                    _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
                    _commandProcessor.OnResponseExecuted += HandleResponseExecuted;
                }
            }
            else
            {
                // Leaving the adventure scene stops response forwarding and turn resets, but the
                // list is not cleared, so the next adventure load reuses it.
                _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
                _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;
            }
        }

        /// <summary>
        /// Completed trackers are removed before the resets so that they are neither reset nor sent
        /// further responses; the payload is not read.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload a)
        {
            _trackers.RemoveAll(t => t.IsCompleted);
            _trackers.ForEach(t => t.Reset());
        }

        /// <summary>
        /// Skips all trackers until the adventure game has started. It then computes the team check
        /// once per response and lets each tracker decide what the response means for its
        /// achievement.
        /// </summary>
        void HandleResponseExecuted(ICommandResponse response)
        {
            if (!_adventureFacade.IsGameStarted)
            {
                return;
            }

            // True when at least one current team is local and human; an empty CurrentTeams gives
            // false, so only trackers with TrackOnOtherPlayersTurns set see the response.
            bool isCurrentTeamLocalAndHuman = _adventureFacade.Teams.CurrentTeams.Any(t => _adventureFacade.Teams.GetIsLocalAndHuman(t.Id));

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
                    // Only the message is logged and the loop continues, so one failing tracker
                    // does not stop the others from receiving the same response.
                    Debug.LogError($"Exception caught for achievement tracker {tracker}: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Maps an achievement name to a tracker built with that name and its own parameters; for
        /// any name without a case, it yields null and returns false.
        /// </summary>
        bool TryCreateTracker(AchievementName achievement, out AbstractAchievementTracker newTracker)
        {
            switch (achievement)
            {
                case AchievementName.CampaignComplete_Alchemists:
                    {
                        // Plain campaign completion uses CampaignAchievementTracker per faction,
                        // while each Hard variant below uses CampaignFinaleAchievementTracker with
                        // CampaignDifficulty.Hard.
                        newTracker = new CampaignAchievementTracker(FactionTypes.Alchemists, _adventureFacade, _campaignManifest, _achievementManager, AchievementName.CampaignComplete_Alchemists);
                        break;
                    }
                case AchievementName.CampaignComplete_AlchemistsHard:
                    {
                        newTracker = new CampaignFinaleAchievementTracker(FactionTypes.Alchemists, CampaignDifficulty.Hard, _adventureFacade, _campaignManifest, _achievementManager, AchievementName.CampaignComplete_AlchemistsHard);
                        break;
                    }
                case AchievementName.CampaignComplete_Elementalists:
                    {
                        newTracker = new CampaignAchievementTracker(FactionTypes.Elementalists, _adventureFacade, _campaignManifest, _achievementManager, AchievementName.CampaignComplete_Elementalists);
                        break;
                    }
                case AchievementName.CampaignComplete_ElementalistsHard:
                    {
                        newTracker = new CampaignFinaleAchievementTracker(FactionTypes.Elementalists, CampaignDifficulty.Hard, _adventureFacade, _campaignManifest, _achievementManager, AchievementName.CampaignComplete_ElementalistsHard);
                        break;
                    }
                case AchievementName.MultiKillTwo:
                    {
                        // MultiKillTwo, MultiKillThree and MultiKillFour share one tracker type
                        // and differ only in the first argument: 2, 3 or 4.
                        newTracker = new MultiKillAchievementTracker(2, _adventureFacade, _achievementManager, AchievementName.MultiKillTwo);
                        break;
                    }
                case AchievementName.FullHouse:
                    {
                        newTracker = new FullHouseAchievementTracker(_adventureFacade, _playerStats, _wielderLookup, _achievementManager, AchievementName.FullHouse);
                        break;
                    }
                case AchievementName.KillingSpree_6:
                    {
                        // The spree count 6 is the only value this tracker is given besides its
                        // dependencies and name.
                        newTracker = new KillingSpreeAchievementTracker(6, _adventureFacade, _achievementManager, AchievementName.KillingSpree_6);
                        break;
                    }
                case AchievementName.CampaignComplete_Macrosages:
                    {
                        newTracker = new CampaignAchievementTracker(FactionTypes.Macrosages, _adventureFacade, _campaignManifest, _achievementManager, AchievementName.CampaignComplete_Macrosages);
                        break;
                    }
                case AchievementName.CampaignComplete_MacrosagesHard:
                    {
                        newTracker = new CampaignFinaleAchievementTracker(FactionTypes.Macrosages, CampaignDifficulty.Hard, _adventureFacade, _campaignManifest, _achievementManager, AchievementName.CampaignComplete_MacrosagesHard);
                        break;
                    }
                case AchievementName.MultiKillThree:
                    {
                        newTracker = new MultiKillAchievementTracker(3, _adventureFacade, _achievementManager, AchievementName.MultiKillThree);
                        break;
                    }
                case AchievementName.CampaignComplete_Sporemongers:
                    {
                        newTracker = new CampaignAchievementTracker(FactionTypes.Sporemongers, _adventureFacade, _campaignManifest, _achievementManager, AchievementName.CampaignComplete_Sporemongers);
                        break;
                    }
                case AchievementName.CampaignComplete_SporemongersHard:
                    {
                        newTracker = new CampaignFinaleAchievementTracker(FactionTypes.Sporemongers, CampaignDifficulty.Hard, _adventureFacade, _campaignManifest, _achievementManager, AchievementName.CampaignComplete_SporemongersHard);
                        break;
                    }
                case AchievementName.TakeATown:
                    {
                        newTracker = new ReclaimTownAchievementTracker(_adventureFacade, _achievementManager, AchievementName.TakeATown);
                        break;
                    }
                case AchievementName.MultiKillFour:
                    {
                        newTracker = new MultiKillAchievementTracker(4, _adventureFacade, _achievementManager, AchievementName.MultiKillFour);
                        break;
                    }
                case AchievementName.WielderLevel_8:
                    {
                        // The four wielder-level achievements share one tracker type and differ
                        // only in the last argument: 8, 16, 24 or 32.
                        newTracker = new WielderLevelAchievementTracker(_adventureFacade, _achievementManager, AchievementName.WielderLevel_8, 8);
                        break;
                    }
                case AchievementName.WielderLevel_16:
                    {
                        newTracker = new WielderLevelAchievementTracker(_adventureFacade, _achievementManager, AchievementName.WielderLevel_16, 16);
                        break;
                    }
                case AchievementName.WielderLevel_24:
                    {
                        newTracker = new WielderLevelAchievementTracker(_adventureFacade, _achievementManager, AchievementName.WielderLevel_24, 24);
                        break;
                    }
                case AchievementName.WielderLevel_32:
                    {
                        newTracker = new WielderLevelAchievementTracker(_adventureFacade, _achievementManager, AchievementName.WielderLevel_32, 32);
                        break;
                    }
                case AchievementName.WinASiegeOffense:
                    {
                        // The flag is the only difference between the two siege trackers: true for
                        // WinASiegeOffense and false for WinASiegeDefense.
                        newTracker = new WinSiegeBattleAchievementTracker(true, _adventureFacade, _achievementManager, AchievementName.WinASiegeOffense);
                        break;
                    }
                case AchievementName.WinASiegeDefense:
                    {
                        newTracker = new WinSiegeBattleAchievementTracker(false, _adventureFacade, _achievementManager, AchievementName.WinASiegeDefense);
                        break;
                    }
                case AchievementName.WinWithAlchemists:
                    {
                        // One WinsWithFactionAchievementTracker exists per faction, each given its
                        // faction as the last argument.
                        newTracker = new WinsWithFactionAchievementTracker(_adventureFacade, _achievementManager, AchievementName.WinWithAlchemists, FactionTypes.Alchemists);
                        break;
                    }
                case AchievementName.WinWithElementalists:
                    {
                        newTracker = new WinsWithFactionAchievementTracker(_adventureFacade, _achievementManager, AchievementName.WinWithElementalists, FactionTypes.Elementalists);
                        break;
                    }
                case AchievementName.WinWithMacrosages:
                    {
                        newTracker = new WinsWithFactionAchievementTracker(_adventureFacade, _achievementManager, AchievementName.WinWithMacrosages, FactionTypes.Macrosages);
                        break;
                    }
                case AchievementName.WinWithSporemongers:
                    {
                        newTracker = new WinsWithFactionAchievementTracker(_adventureFacade, _achievementManager, AchievementName.WinWithSporemongers, FactionTypes.Sporemongers);
                        break;
                    }
                case AchievementName.MPAdventureWins:
                    {
                        newTracker = new MultiplayerWinsAchievementTracker(_adventureFacade, _achievementManager, AchievementName.MPAdventureWins);
                        break;
                    }
                case AchievementName.CountOfMonteHealso:
                    {
                        newTracker = new TownCompletionAchievementTracker(_adventureFacade, _achievementManager, AchievementName.CountOfMonteHealso);
                        break;
                    }
                case AchievementName.ItemMaster:
                    {
                        newTracker = new ArtifactsEquippedAchievementTracker(_adventureFacade, _achievementManager, AchievementName.ItemMaster);
                        break;
                    }
                default:
                    {
                        // Names that are battle achievements, or that have no adventure tracker,
                        // end here and add nothing to the list.
                        newTracker = null;
                        break;
                    }
            }

            // Success is decided only by whether a case assigned a tracker.
            return newTracker != null;
        }
    }
}
