/*
 * Reports the lifecycle of an adventure game as analytics events. At start, a server event goes
 * out only when hosting, and one client event goes out per local human team; the start is then
 * forwarded to the campaign events. At end, a server summary is sent and the game is handed to the
 * troop, wielder, research, building and artifact collectors. When a team's game is over, the
 * local team gets a client event, or an AI team's result goes to the AI events when hosting. Phase
 * reports summarise a team's statistics and its recent turn durations.
 */
using Analytics.Events;
using Fennelia.Analytics;
using Fennelia.GameConfig;
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using System.Linq;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;

namespace Analytics.Events
{
/// <summary>
/// Keeps no mutable state of its own: every method reads the game and facade at call time, so a
/// later call reports later values.
/// </summary>
public class GameEventManager : IGameEvents
{
    /// <summary>
    /// Caps how many of the most recent non-empty rounds feed average_turn_duration in
    /// ReportGamePhaseOver; raising it averages over a longer window.
    /// </summary>
    public const int NUM_ROUNDS_TO_MEASURE = 5;
    
    /// <summary>
    /// All collaborators are injected once and are readonly; the *Events fields receive calls
    /// forwarded from the lifecycle methods instead of having events built here.
    /// </summary>
    private readonly ILavaAnalytics _lavaAnalytics;
    private readonly AnalyticsUtilities _utilities;
    private readonly PlatformInformation _platformInformation;
    private readonly IClientSettings _clientSettings;
    private readonly IGameConfig _gameConfig;
    private readonly IInputManager _inputManager;
    private readonly ICampaignEvents _campaignEvents;
    private readonly IAiEvents _aiEvents;
    private readonly ITroopEvents _troopEvents;
    private readonly IWielderEvents _wielderEvents;
    private readonly IResearchEvents _researchEvents;
    private readonly IBuildingEvents _buildingEvents;
    private readonly INetworkEvents _networkEvents;
    private readonly IArtifactEvents _artifactEvents;
    
    public GameEventManager(ILavaAnalytics lavaAnalytics,
        AnalyticsUtilities utilities,
        PlatformInformation platformInformation,
        IClientSettings clientSettings,
        IGameConfig gameConfig,
        IInputManager inputManager,
        ICampaignEvents campaignEvents,
        IAiEvents aiEvents,
        ITroopEvents troopEvents,
        IWielderEvents wielderEvents,
        IResearchEvents researchEvents,
        IBuildingEvents buildingEvents,
        INetworkEvents networkEvents,
        IArtifactEvents artifactEvents)
    {
        _lavaAnalytics = lavaAnalytics;
        _utilities = utilities;
        _platformInformation = platformInformation;
        _clientSettings = clientSettings;
        _gameConfig = gameConfig;
        _inputManager = inputManager;
        _campaignEvents = campaignEvents;
        _aiEvents = aiEvents;
        _troopEvents = troopEvents;
        _wielderEvents = wielderEvents;
        _researchEvents = researchEvents;
        _buildingEvents = buildingEvents;
        _networkEvents = networkEvents;
        _artifactEvents = artifactEvents;
    }
    
    /// <summary>
    /// Order is host-only server event, then client events for local humans, then campaign start; a
    /// host with a local human therefore sends both a server and a client start event.
    /// </summary>
    public void Started(IGame game, IClientAdventureFacade adventureFacade)
    {
        ServerStarted(game, adventureFacade);
        ClientStarted(game, adventureFacade);
        _campaignEvents.CampaignMapStarted(game, adventureFacade);
    }

    public void Ended(IGame game, ICommonAdventureFacade adventureFacade)
    {
        // Integer division truncates, so 125 seconds gives 2 minutes and anything under 60 seconds
        // gives 0.
        int minutesPassed = adventureFacade.SecondsPassed / 60;
        MapFormat map = adventureFacade.Level.GetMap();
        // Unlike the start event, this has no hosting check and is sent by every caller;
        // turn_count is CurrentRound + 1, so round 9 reports 10.
        _lavaAnalytics.SendSignificantEvent(new GameEndedServerEvent
        {
            social_platform_name = _platformInformation.StandaloneVendor.ToString(),
            platform_name = _platformInformation.Platform.ToString(),
            
            save_game_id = game.gameCode, 
            game_elo_rating = game.properties.averageEloRating,
            game_type = _utilities.GetGameType(adventureFacade).ToString(),
            game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
            map = map.Metadata.PathName,
            map_tag = map.Metadata.MapTags.FirstOrDefault().ToString(),
            human_team_count = adventureFacade.Teams.HumanControlledTeamsCount,
            ai_team_count = adventureFacade.Teams.AiControlledTeamsCount,
            region = game.region.ToString(),
            public_game = !game.properties.isInviteOnly,
            force_quick_battles = adventureFacade.MapSettings.ForceQuickbattles.ToString(),
            disable_random_events = adventureFacade.MapSettings.DisableRandomEvents,
            resources_multiplier = adventureFacade.MapSettings.ResourcesMultiplier.ToString(),
            dwelling_multiplier = adventureFacade.MapSettings.DwellingMultiplier.ToString(),
            hostile_initial_size = adventureFacade.MapSettings.HostileInitialSize.ToString(),
            hostile_growth_rate = adventureFacade.MapSettings.HostileGrowthRate.ToString(),
            wielder_cap = adventureFacade.MapSettings.WielderCap,
            simultaneous_turns = adventureFacade.MapSettings.SimultaneousTurns,
            humans_fight_for_hostiles = adventureFacade.MapSettings.HumansFightForHostiles,
            win_condition = GetWinCondition(map),
            client_experience = _utilities.CurrentClientExperience.ToString(),
            ai_difficulty = GetAiDifficulty(adventureFacade),
            game_count = _clientSettings.TotalAdventureGamesFinishedCount, 
            turn_count = adventureFacade.Teams.CurrentRound + 1,
            minutes_passed = minutesPassed,
            is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
            humans_in_partnerships = adventureFacade.Teams.TotalHumansInPartnership(),
            computers_in_partnerships = adventureFacade.Teams.TotalComputersInPartnership(),
            load_count = adventureFacade.LoadCount,
            
        });
        
        // Runs only after the summary event is queued; each collector gets its own events sink
        // plus the same facade and game config, in this fixed order.
        TroopEventsManager.TryCollectAllFromGame(_troopEvents, adventureFacade, _gameConfig); 
        WielderEventsManager.TryCollectAllFromGame(_wielderEvents, adventureFacade, _gameConfig); 
        ResearchEventsManager.TryCollectAllFromGame(_researchEvents, adventureFacade, _gameConfig); 
        BuildingEventsManager.TryCollectAllFromGame(_buildingEvents, adventureFacade, _gameConfig); 
        ArtifactEventsManager.TryCollectAllFromGame(_artifactEvents, adventureFacade, _gameConfig); 
    }

    public void ClientGameOver(
        IGame game, 
        IClientAdventureFacade adventureFacade, 
        int teamId, 
        GameOverReason reason, 
        string condition, 
        float aiAverageTurnReasoningTimeInSeconds)
    {
        // The team's highest phase reached so far, taken from its statistics; it drives both the
        // late-game compensation below and ai_system_game_phase.
        ITeamState team = adventureFacade.Teams.Get(teamId);
        GamePhase gamePhase = team.Statistics.GetHighestGamePhase();
        // Any other highest phase sends no phase report from this method.
        if (gamePhase == GamePhase.Late)
        {
            // Quick battle end of game can happened before we reach late game. So we need to compensate for that here.
            ReportGamePhaseOver(game, teamId, gamePhase, aiAverageTurnReasoningTimeInSeconds);
        }

        // if the game is being hosted, notify the server for an AI team.
        if (game.isHosting && team.IsAiPlayer())    
        {
            // Returning here means a hosted AI team never gets a client event, a campaign end or a
            // network end.
            _aiEvents.MapEnded(game, adventureFacade, teamId, reason, condition);
            return;
        }
        
        // Only a locally controlled team reaches the client event; remote human teams and AI teams
        // on a non-hosting client produce nothing beyond the phase report above.
        if (adventureFacade.Teams.GetIsLocal(teamId))
        {
            MapFormat map = adventureFacade.Level.GetMap();
            // win_condition uses the condition string passed in, not GetWinCondition;
            // last_battle_location joins the coordinates with an x, so (12, 7) becomes "12x7";
            // partnership counts are taken for this team's id.
            _lavaAnalytics.SendSignificantEvent(new GameEndedClientEvent
            {
                save_game_id = game.gameCode,
                
                ai_system_game_phase = gamePhase.ToString(),
                game_type = _utilities.GetGameType(adventureFacade).ToString(),
                game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
                map = map.Metadata.PathName,
                win_condition = condition,
                client_experience = _utilities.CurrentClientExperience.ToString(),
                faction = new FactionReference(team.FactionIndex).GetAsType().ToString(),
                
                game_over_reason = reason.ToString(),
                greatest_army_value = team.Statistics.GetHighestArmyValue(),
                battle_count = team.Statistics.GetTotalNumberOfBattles(),
                battle_win_ratio = team.Statistics.GetBattleWinPercent(),
                battle_quick_battle_ratio = team.Statistics.GetQuickBattlePercent(),
                max_gold_income = team.Statistics.GetMaxResourceIncome(ResourceType.Gold),
                max_gold_unspent = team.Statistics.GetMaxUnspentResources(ResourceType.Gold),
                random_event_count = team.Statistics.GetTotalNumberOfRandomEvents(),
                last_battle_location = $"{team.Statistics.LastBattleLocation.x}x{team.Statistics.LastBattleLocation.y}",
                last_battle_encounter_name = team.Statistics.LastBattleEncounterName,
                greatest_wielder_count = team.Statistics.GetMaxAliveWielders(),
                greatest_town_or_settlement_count = team.Statistics.GetMaxTownsOrSettlement(),

                is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
                input_method = _inputManager.CurrentInputMode.ToString(),
                gamepad_type = _inputManager.CurrentGamepadType.ToString(),
                
                humans_in_partnerships = adventureFacade.Teams.TotalHumansInPartnership(team.Id),
                computers_in_partnerships = adventureFacade.Teams.TotalComputersInPartnership(team.Id),
                
                alltime_gold = team.Resources.Gold.AllTimeAmount,
                alltime_stone = team.Resources.Stone.AllTimeAmount,
                alltime_wood = team.Resources.Wood.AllTimeAmount,
                alltime_glimmerweave = team.Resources.Glimmerweave.AllTimeAmount,
                alltime_ancientamber = team.Resources.AncientAmber.AllTimeAmount,
                alltime_celestialore = team.Resources.CelestialOre.AllTimeAmount,
                highest_level_wielder = team.Statistics.GetWielderMaxLevel(),
                beacon_teleport_count = team.Statistics.BeaconTeleportCount
            });
            // Campaign end receives the game-over reason, and the network is notified afterwards;
            // both happen only for a local team.
            _campaignEvents.CampaignMapEnded(game, adventureFacade, reason);
            _networkEvents.GameEnded(game);
        }
    }

    /// <summary>
    /// Sends one GamePhaseReport for a team. AI teams are reported only by the host and human teams
    /// only by the client that controls them, so each team is reported once.
    /// </summary>
    public void ReportGamePhaseOver(IGame game, int teamId, GamePhase gamePhase, float aiAverageTurnReasoningTimeInSeconds)
    {
        // Resolved from the client's context rather than passed in, and fetched before the
        // Undefined check, so game.client must be able to supply it even when nothing is sent.
        IClientAdventureFacade adventureFacade = game.client.Context.GetInstance<IClientAdventureFacade>();
        // An Undefined phase produces no report.
        if (gamePhase == GamePhase.Undefined) 
        {
            return;
        }

        ITeamState team = adventureFacade.Teams.Get(teamId);
        // AI teams pass only when hosting; human teams pass only when local.
        if (team.IsAiPlayer()) 
        {
            if (!game.isHosting) 
            {
                // The AI ticks on the server instance so it will generate this event there.
                return;
            }
        } 
        else if (!adventureFacade.Teams.GetIsLocal(teamId)) 
        {
            // only send the event for the local team.
            return;
        }

        MapFormat map = adventureFacade.Level.GetMap();
        // AI teams report "AI" here instead of the local client's experience value, which would
        // describe the host's player rather than the AI.
        string clientExperience = team.IsAiPlayer() ? "AI" : _utilities.CurrentClientExperience.ToString();
        // Averages the seconds of up to NUM_ROUNDS_TO_MEASURE recent rounds that had a turn.
        int validTurns = 0;
        int totalDuration = 0;
        // Starts at the round before the current one, because the current round is still in
        // progress, and stops at round 1. Example: CurrentRound 4, with rounds 3, 2 and 1 taking
        // 40, 0 and 20 seconds, counts 2 rounds totalling 60.
        for (int roundId = adventureFacade.Teams.CurrentRound - 1; roundId >= 1 ; roundId--)
        {
            int seconds = team.Statistics.GetRoundData(roundId).SecondsPassed;
            if (seconds == 0)
            {
                // This is caused by the player being in the timout period. So there were no turn that round!
                continue;
            }

            totalDuration += seconds;
            validTurns++;
            if (validTurns >= NUM_ROUNDS_TO_MEASURE)
            {
                break;
            }
        }
        // Zero when no round qualifies, for example when CurrentRound is 1 or less, or all rounds
        // are 0. Integer division truncates, so 61 / 2 gives 30.
        int averageTurnDuration = validTurns == 0 ? 0 : totalDuration / validTurns;
        // Human teams report "N/A" because they have no AI difficulty.
        string difficulty = team.IsAiPlayer() ? team.AiDifficulty.ToString() : "N/A";
        // The map is fetched again inline for the map field, but from the same level as map;
        // turn_count is CurrentRound + 1.
        _lavaAnalytics.SendSignificantEvent(new GamePhaseReport
        {
            game_type = _utilities.GetGameType(adventureFacade).ToString(),
            game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
            map = adventureFacade.Level.GetMap().Metadata.PathName,
            win_condition = GetWinCondition(map),
            client_experience = clientExperience,
            faction = new FactionReference(team.FactionIndex).GetAsType().ToString(),
            
            greatest_army_value = team.Statistics.GetHighestArmyValue(),
            battle_count = team.Statistics.GetTotalNumberOfBattles(),
            battle_win_ratio = team.Statistics.GetBattleWinPercent(),
            max_gold_income = team.Statistics.GetMaxResourceIncome(ResourceType.Gold),
            max_gold_unspent = team.Statistics.GetMaxUnspentResources(ResourceType.Gold),
            greatest_wielder_count = team.Statistics.GetMaxAliveWielders(),
            greatest_town_or_settlement_count = team.Statistics.GetMaxTownsOrSettlement(),
            turn_count = adventureFacade.Teams.CurrentRound + 1,
            
            ai_system_game_phase = gamePhase.ToString(),
            average_turn_duration = averageTurnDuration,
            ai_average_turn_reasoning_duration = aiAverageTurnReasoningTimeInSeconds,
            is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
            ai_difficulty = difficulty,
            
            alltime_gold = team.Resources.Gold.AllTimeAmount,
            alltime_stone = team.Resources.Stone.AllTimeAmount,
            alltime_wood = team.Resources.Wood.AllTimeAmount,
            alltime_glimmerweave = team.Resources.Glimmerweave.AllTimeAmount,
            alltime_ancientamber = team.Resources.AncientAmber.AllTimeAmount,
            alltime_celestialore = team.Resources.CelestialOre.AllTimeAmount,
            highest_level_wielder = team.Statistics.GetWielderMaxLevel()
        });
    }

    /// <summary>
    /// Reports only the first win condition's name; a null or empty array gives "None".
    /// </summary>
    private static string GetWinCondition(MapFormat map)
    {
        AdventureWinCondition[] winConditions = map.Metadata.WinConditions;
        if (winConditions == null || winConditions.Length == 0)
        {
            return "None";
        }
        AdventureWinCondition firstWinCondition = winConditions.FirstOrDefault();
        return firstWinCondition.ToString();
    }

    /// <summary>
    /// Returns the highest difficulty among non-neutral AI teams, by enum integer value, or "None"
    /// when there are none. Example: teams at values 1 and 3 report the name of value 3.
    /// </summary>
    private static string GetAiDifficulty(ICommonAdventureFacade adventureFacade)
    {
        string aiDifficulty = "None";
        ITeamState[] aiTeams = adventureFacade.Teams.All.Where(x => x.IsAiPlayer() && !x.GetIsNeutral()).ToArray();
        if (aiTeams.Length > 0)
        {
            aiDifficulty = aiTeams.Select(x => x.AiDifficulty).OrderByDescending(x => (int)x).First().ToString();
        }

        return aiDifficulty;
    }

    /// <summary>
    /// Only the hosting instance sends the server start event; other clients return without sending
    /// anything.
    /// </summary>
    private void ServerStarted(IGame game, ICommonAdventureFacade adventureFacade)
    {
        if (!game.isHosting) 
        {
            return;
        }
        MapFormat map = adventureFacade.Level.GetMap();
        _lavaAnalytics.SendSignificantEvent(new GameStartedServerEvent
        {
            social_platform_name = _platformInformation.StandaloneVendor.ToString(),
            platform_name = _platformInformation.Platform.ToString(),
            
            save_game_id = game.gameCode, 
            game_elo_rating = game.properties.averageEloRating,
            game_type = _utilities.GetGameType(adventureFacade).ToString(),
            game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
            map = map.Metadata.PathName,
            map_tag = map.Metadata.MapTags.FirstOrDefault().ToString(),
            is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
            human_team_count = adventureFacade.Teams.HumanControlledTeamsCount,
            ai_team_count = adventureFacade.Teams.AiControlledTeamsCount,
            region = game.region.ToString(),
            public_game = !game.properties.isInviteOnly,
            force_quick_battles = adventureFacade.MapSettings.ForceQuickbattles.ToString(),
            disable_random_events = adventureFacade.MapSettings.DisableRandomEvents,
            resources_multiplier = adventureFacade.MapSettings.ResourcesMultiplier.ToString(),
            dwelling_multiplier = adventureFacade.MapSettings.DwellingMultiplier.ToString(),
            hostile_initial_size = adventureFacade.MapSettings.HostileInitialSize.ToString(),
            hostile_growth_rate = adventureFacade.MapSettings.HostileGrowthRate.ToString(),
            wielder_cap = adventureFacade.MapSettings.WielderCap,
            simultaneous_turns = adventureFacade.MapSettings.SimultaneousTurns,
            humans_fight_for_hostiles = adventureFacade.MapSettings.HumansFightForHostiles,
            win_condition = GetWinCondition(map),
            client_experience = _utilities.CurrentClientExperience.ToString(),
            ai_difficulty = GetAiDifficulty(adventureFacade),
            game_count = _clientSettings.TotalAdventureGamesFinishedCount,
            
            humans_in_partnerships = adventureFacade.Teams.TotalHumansInPartnership(),
            computers_in_partnerships = adventureFacade.Teams.TotalComputersInPartnership(),
            load_count = adventureFacade.LoadCount,
            
        });
    }
    
    private void ClientStarted(IGame game, IClientAdventureFacade adventureFacade)
    {
        // Local human teams only; AI teams, even when local, and remote humans get no client start
        // event.
        ITeamState[] localHumanTeams = adventureFacade.Teams.All
            .Where(x => x.IsHumanPlayer() && adventureFacade.Teams.GetIsLocal(x.Id))
            .ToArray();
        
        // With no local human team, nothing is sent and the map is not read.
        if(localHumanTeams.Length == 0)
        {
            return;
        }
        
        MapFormat map = adventureFacade.Level.GetMap();
        // there could be multiple local players if the move to partnership mode: send one event per local human team.
        foreach(ITeamState localHumanTeam in localHumanTeams)
        {
            // The team's earliest-born commander, lowest BirthNumber, is taken as the starting
            // wielder.
            ICommanderState wielder =adventureFacade.Commanders
                .GetForTeam(localHumanTeam.Id, false, false)
                .OrderBy(x => x.BirthNumber).FirstOrDefault();

            // "None" when the team has no commander; "Random" when the commander came from a
            // random reference, otherwise the reference's name.
            string startingWielder = "None";
            if (wielder != null)
            {
                startingWielder = wielder.WasCreatedFromRandomReference ? "Random" : wielder.Reference.Name;
            }

            string teamColor;
            try
            {
                // The team color is offset by one before mapping to TeamColor, so Color 0 reports
                // the name of TeamColor value 1; any exception reports "Exception" instead of
                // aborting the event.
                teamColor = ((TeamColor)(localHumanTeam.Color+1)).ToString();
            }
            catch(System.Exception)
            {
                teamColor = "Exception";
            }

            // One event per local human team, so a client with several local partners sends
            // several events sharing save_game_id.
            _lavaAnalytics.SendSignificantEvent(new GameStartedClientEvent
            {
                save_game_id = game.gameCode, 
                game_type = _utilities.GetGameType(adventureFacade).ToString(),
                game_mode = adventureFacade.Level.StartInfo.Mode.ToString(),
                map = map.Metadata.PathName,
                is_randomly_generated_map = map.Metadata.IsRandomlyGenerated,
                win_condition = GetWinCondition(map),
                client_experience = _utilities.CurrentClientExperience.ToString(),
                faction = new FactionReference(localHumanTeam.FactionIndex).GetAsType().ToString(),
                
                starting_wielder = startingWielder,
                team_color = teamColor,
                input_method = _inputManager.CurrentInputMode.ToString(),
                gamepad_type = _inputManager.CurrentGamepadType.ToString(),
                humans_in_partnerships = adventureFacade.Teams.TotalHumansInPartnership(localHumanTeam.Id),
                computers_in_partnerships = adventureFacade.Teams.TotalComputersInPartnership(localHumanTeam.Id),
            });
        }
    }
}
}
