/*
 * Builds the lobby state and configures the server's network teams, either from a saved game or
 * from a newly chosen map. The save path copies each saved team's settings, name and color onto
 * its network team, removes teams the save lacks, and completes at once. The new-map path hands
 * three coroutines, SetMap, AssignTeams and SetMapSettings, to the task processor, or steps each
 * directly when DisableAsyncLoading is set. AssignTeams and SetMapSettings read
 * lobbyState.CurrentMap, so SetMap must have filled it before they run. Both paths finish by
 * setting the game's maxPlayers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat.AdventureMapMetadata;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Pool;

namespace SongsOfConquest.Common.Lobby
{
    [UsedImplicitly]
    public class LobbyStateFactory : ILobbyStateFactory
    {
        /// <summary>
        /// Player-preferences keys for the lobby's last resource, dwelling, wielder cap and hostile
        /// growth choices; SetMapSettings reads them through Unity's static PlayerPrefs, not
        /// through the injected _playerPrefs that SetMap uses for the map key.
        /// </summary>
        private const string ResourceSaveKey = "adventure.lobby.resources";
        private const string DwellingMultiplierSaveKey = "adventure.lobby.DwellingMaxAmountMultiplier";
        private const string WielderCapSaveKey = "adventure.lobby.WielderCap";
        private const string HostileGrowthRateSaveKey = "adventure.lobby.HostileGrowthMultiplier";

        /// <summary>
        /// Static, so it affects every factory instance at once. When true, Create for a new map
        /// steps the coroutines directly on the caller and returns a precompleted Async instead of
        /// going through the task processor.
        /// </summary>
        public static bool DisableAsyncLoading = false;

        private IAsyncTaskProcessor _taskProcessor;
        private IAdventureMapProvider _mapProvider;
        private IPlayerPrefs _playerPrefs;
        private ILocalizationHandler _localizationHandler;

        private readonly IPlatformNameManager _platformNameManager;
        private readonly ILog _log;
        private readonly IMapEntityManifestRetriever _manifestRetriever;
        private readonly ITeamColorManifest _teamColorManifest;
        private readonly IObjectSerializer _objectSerializer;

        public LobbyStateFactory(IAsyncTaskProcessor taskProcessor, IAdventureMapProvider mapProvider,
            IPlayerPrefs playerPrefs, ILocalizationHandler localizationHandler, IPlatformNameManager platformNameManager,
            ILog log, IMapEntityManifestRetriever manifestRetriever, ITeamColorManifest teamColorManifest, IObjectSerializer objectSerializer)
        {
            _taskProcessor = taskProcessor;
            _mapProvider = mapProvider;
            _playerPrefs = playerPrefs;
            _localizationHandler = localizationHandler;
            _platformNameManager = platformNameManager;
            _log = log;
            _manifestRetriever = manifestRetriever;
            _teamColorManifest = teamColorManifest;
            _objectSerializer = objectSerializer;
        }

        /// <summary>
        /// Rebuilds a lobby from a save. The state is typed Loading and takes its map metadata,
        /// starting locations and map settings from savedState, with metadata kept as
        /// LoadedMetaData. No work is deferred, so the Async is completed before it is returned.
        /// </summary>
        public Async<LobbyState> Create(Fennelia.Networking.IGame game, SaveGameMetadata metadata, AdventureState savedState)
        {
            Async<LobbyState> async = new Async<LobbyState>();

            LobbyState lobby = new LobbyState
            {
                Type = LobbyStateType.Loading,
                LoadedMetaData = metadata,
                CurrentMap = savedState.LevelState.Map.Metadata,
                StartingLocations = MiniMapPreviewStartingLocation.ExtractStartingLocations(savedState.LevelState.Map, _manifestRetriever, _objectSerializer),
                MapSettings = savedState.MapSettings
            };

            lobby.Teams.Clear();
            IServerTeamManager teamManager = game.server.Teams;
            // Visits team slots 0 to 7 through Get. Each network team is cleared first, then
            // rebuilt from the saved team with the same id, or removed from the server when the
            // save has no such team.
            for (int i = 0; i < 8; ++i)
            {
                ITeam networkTeam = teamManager.Get(i);

                teamManager.ClearTeam(networkTeam.TeamID);
                
                // Matched by team id, not slot index; FirstOrDefault gives null when no saved team
                // has the id.
                ITeamState sohTeam = savedState.Teams.FirstOrDefault(x => x.Id == networkTeam.TeamID);
                if (sohTeam is not null)
                {
                    // Partnerships may be null; then, as when no partnership lists this team,
                    // partnership is null and PartnershipIndex falls back to the team's own id, so
                    // team 3 with no partnership gets index 3.
                    IPartnershipState partnership =
                        savedState.Partnerships?.FirstOrDefault(p => p.TeamsInPartnership.Contains(networkTeam.TeamID));

                    // IsColorForced is true because the saved color is written to the network team
                    // below; the stored name comes from the platform name manager rather than
                    // straight from the saved team.
                    LobbyTeamState team = new LobbyTeamState()
                    {
                        Id = networkTeam.TeamID,
                        IsColorForced = true,

                        AiMode = sohTeam.AiMode,
                        AiDifficulty = sohTeam.AiDifficulty,
                        FactionIndex = sohTeam.FactionIndex,
                        PlayerSettings = sohTeam.PlayerSettings,

                        StoredName = _platformNameManager.GetName(sohTeam),
                        IsAlive = sohTeam.IsAlive,
                        PartnershipIndex = partnership?.Id ?? networkTeam.TeamID,
                    };

                    // Any AiMode other than 0 makes the network team computer-controlled, matching
                    // the AiMode copied into the lobby entry.
                    teamManager.SetComputerControlled(networkTeam.TeamID, sohTeam.AiMode != 0);
                    teamManager.SetName(networkTeam.TeamID, _platformNameManager.GetName(sohTeam));
                    teamManager.SetColor(networkTeam.TeamID, sohTeam.Color);
                    
                    lobby.Teams.Add(team);
                }
                else
                {
                    teamManager.Remove(networkTeam.TeamID);
                }
            }

            // Counts saved teams that are alive and not neutral, whatever their AI mode: a save
            // with two living players, one defeated player and a neutral team gives maxPlayers 2.
            game.properties.maxPlayers = savedState.Teams.Count(x => x.IsAlive && !x.GetIsNeutral());
            
            async.Complete(lobby);
            return async;
        }

        /// <summary>
        /// Starts a lobby for a new game. presetMap may be null, in which case SetMap picks a
        /// remembered or default map; onProgress, if given, is told of the three steps at 10, 50
        /// and 90 percent.
        /// </summary>
        public Async<LobbyState> Create(Fennelia.Networking.IGame game, MapProviderData? presetMap, Action<OnProgressPayload> onProgress = null)
        {
            Async<LobbyState> lobbyAsync = new Async<LobbyState>();
            LobbyState lobbyState = new LobbyState();

            if (DisableAsyncLoading)
            {
                // Each coroutine gets a single MoveNext, which runs it up to its first yield;
                // AssignTeams and SetMapSettings do all their work before that point.
                SetMap(lobbyState, presetMap, onProgress).MoveNext();
                AssignTeams(game, lobbyState, onProgress).MoveNext();
                SetMapSettings(game, lobbyState, onProgress).MoveNext();
                game.properties.maxPlayers = lobbyState.CurrentMap.GetHumanPlayerCount();
                return Async.MakePrecompleted(lobbyState);
            }

            // The callback runs once the processor is done with the three coroutines; only then is
            // maxPlayers set from the chosen map's human player count and the Async completed, so
            // the lobby handed to callers already has CurrentMap.
            _taskProcessor.Process(new[]
                {
                    SetMap(lobbyState, presetMap, onProgress),
                    AssignTeams(game, lobbyState, onProgress),
                    SetMapSettings(game, lobbyState, onProgress)
                },
                () =>
                {
                    game.properties.maxPlayers = lobbyState.CurrentMap.GetHumanPlayerCount();
                    lobbyAsync.Complete(lobbyState);
                });

            return lobbyAsync;
        }
        
        /// <summary>
        /// Chooses the map and fills CurrentMapProviderData, CurrentMap and StartingLocations.
        /// Priority is presetMap, then the remembered preference matched by path among internal
        /// skirmish levels, then by name among local levels, then the first internal level. Local
        /// levels are fetched only when the remembered map is not found among internal ones.
        /// </summary>
        private IEnumerator SetMap(ILobbyState lobbyState, MapProviderData? presetMap, Action<OnProgressPayload> onProgress)
        {
            onProgress?.Invoke(new OnProgressPayload()
            {
                LoadingText = _localizationHandler.GetText("Lobby/CreateLobby/SetMap"),
                ProgressPercent = 0.1f
            });

            // The pooled list goes back to ListPool when the block ends, so the list itself must
            // not be kept past it.
            using (ListPool<MapProviderData>.Get(out List<MapProviderData> providers))
            {
                // The UniTask is awaited by polling: each yield hands control back to whatever
                // drives the coroutine until the awaiter reports completion, so the load does not
                // block.
                UniTask.Awaiter getInternalLevels = _mapProvider.GetInternalSkirmishLevelsData(providers).GetAwaiter();
                while (getInternalLevels.IsCompleted == false)
                {
                    yield return null;
                }
                
                MapProviderData? mapProviderData = presetMap;

                if (mapProviderData is null && _playerPrefs.HasKey(LobbyConstants.PreviouslySelectedMapPlayerPrefsKey))
                {
                    string previouslySelectedMap = _playerPrefs.GetString(LobbyConstants.PreviouslySelectedMapPlayerPrefsKey, "");
                    foreach (MapProviderData d in providers)
                    {
                        if (d.path == previouslySelectedMap)
                        {
                            mapProviderData = d;
                            break;
                        }
                    }

                    if (!mapProviderData.HasValue)
                    {
                        using (ListPool<MapProviderData>.Get(out List<MapProviderData> localProviders))
                        {
                            UniTask.Awaiter getLocalLevels = _mapProvider.GetLocalLevelsData(localProviders).GetAwaiter();
                            while (getLocalLevels.IsCompleted == false)
                            {
                                yield return null;
                            }

                            foreach (MapProviderData d in localProviders)
                            {
                                // Local levels are compared on name, not path, so the stored
                                // string must equal a local level's name to match here.
                                if (d.name == previouslySelectedMap)
                                {
                                    mapProviderData = d;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!mapProviderData.HasValue)
                {
                    // Last resort is the first internal level; an empty provider list makes this
                    // indexer throw ArgumentOutOfRangeException.
                    mapProviderData = providers[ 0 ];
                }

                UniTask<MapFormat> getLevel = _mapProvider.GetLevel(mapProviderData.Value, null, default, ensureCompability: true);
                // Polls a fresh awaiter each step; GetResult is read only after completion, so it
                // returns the map without waiting.
                while (getLevel.GetAwaiter().IsCompleted == false)
                {
                    yield return null;
                }

                MapFormat map = getLevel.GetAwaiter().GetResult();

                lobbyState.CurrentMapProviderData = mapProviderData.Value;
                lobbyState.CurrentMap = map.Metadata;
                // Starting locations are extracted from the whole map, while only its metadata is
                // kept on the lobby.
                lobbyState.StartingLocations = MiniMapPreviewStartingLocation.ExtractStartingLocations(map, _manifestRetriever, _objectSerializer);
            }
        }

        /// <summary>
        /// Creates one lobby entry for every network team. Slots below the map's total player count
        /// get the map's forced names, colors, AI, factions and partnerships; the rest are cleared
        /// but still listed as empty neutral entries. Afterwards, teams without a forced color that
        /// share a color are moved to an unused one.
        /// </summary>
        private IEnumerator AssignTeams(Fennelia.Networking.IGame game, ILobbyState lobbyState, Action<OnProgressPayload> onProgress)
        {
            onProgress?.Invoke(new OnProgressPayload()
            {
                LoadingText = _localizationHandler.GetText("Lobby/CreateLobby/SetTeams"),
                ProgressPercent = 0.5f
            });

            IServerTeamManager teamManager = game.server.Teams;
            IAiAdventureDifficultySettings aiSettings = game.server.Context.GetInstance<IAiAdventureDifficultySettings>();

            // Slots are filled by position in All: a four-player map sets up All[0] to All[3], and
            // All[4] onward take the else branch.
            int totalPlayers = lobbyState.CurrentMap.GetTotalPlayerCount();
            for (int i = 0; i < teamManager.All.Length; ++i)
            {
                ITeam networkTeam = teamManager.All[i];

                LobbyTeamState teamState = new LobbyTeamState()
                {
                    Id = networkTeam.TeamID,
                    IsColorForced = false,
                    FactionIndex = (int)FactionTypes.NEUTRAL_FACTION_INDEX,
                    StoredName = "Empty",
                    IsAlive = true,
                    PartnershipIndex = networkTeam.TeamID,
                    PlayerSettings = new LobbyPlayerSettings()
                };

                if (i < totalPlayers)
                {
                    string name = networkTeam.Name;
                    
                    // Forced values are looked up by team id; when none matches, FirstOrDefault
                    // yields null and the team keeps its current name.
                    ForcedName forcedName = lobbyState.CurrentMap.ForcedNames.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                    if (forcedName is not null)
                    {
                        name = forcedName.Name;
                        teamManager.SetName(networkTeam.TeamID, name);
                    }

                    ForcedTeamColor forcedColor = lobbyState.CurrentMap.ForcedTeamColors.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                    // No forced entry and an explicit Default both count as unforced; only a real
                    // color is pushed to the server and marks the entry IsColorForced, which
                    // exempts it from the auto-assignment below.
                    TeamColor color = forcedColor?.Color ?? TeamColor.Default;
                    if (color != TeamColor.Default)
                    {
                        teamManager.SetColor(networkTeam.TeamID, color.GetTeamColorIndex());
                    }

                    // AI teams start neutral with player settings derived from their current
                    // AiDifficulty; human teams get a random specific faction instead.
                    if (networkTeam.IsComputerControlled)
                    {
                        teamState.AiMode = AiMode.On;
                        teamState.FactionIndex = (int)FactionTypes.NEUTRAL_FACTION_INDEX;
                        teamState.PlayerSettings = new LobbyPlayerSettings();
                        teamState.PlayerSettings.SetFromAiDifficulty(aiSettings, teamState.AiDifficulty);
                    }
                    else
                    {
                        teamState.AiMode = AiMode.Off;
                        teamState.FactionIndex = (int)FactionTypesExtensions.GetRandomSpecificFaction();
                    }

                    ForcedAi forcedAi = lobbyState.CurrentMap.ForcedAis.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                    // A forced AI overrides the branch above, even for a human-controlled slot:
                    // the network team is cleared, made computer-controlled, and the entry becomes
                    // a neutral AI.
                    if (forcedAi is {IsForced: true })
                    {
                        teamManager.ClearTeam(networkTeam.TeamID);
                        teamManager.SetComputerControlled(networkTeam.TeamID, true);
                        teamState.AiMode = AiMode.On;
                        teamState.FactionIndex = (int)FactionTypes.NEUTRAL_FACTION_INDEX;

                        AiDifficulty chosenDifficulty = forcedAi.Difficulty;

                        // Difficulty values outside the enum, such as those from an older map
                        // file, are replaced by the settings' default difficulty and logged as an
                        // error before use.
                        if (Enum.IsDefined(typeof(AiDifficulty), chosenDifficulty) == false)
                        {
                            AiDifficulty fallbackDifficulty = aiSettings.GetDefaultDifficulty();
                            Debug.LogError($"Could not find a difficulty to set in AI with value:{chosenDifficulty}. Probably because of outdated MapFormat or new type of AI difficulty! Setting to {fallbackDifficulty}");
                            chosenDifficulty = fallbackDifficulty;
                        }
                        
                        _log.Info($"Forced team {teamState.Id}'s AI to {AiMode.On} with difficulty {chosenDifficulty}");
                        teamState.AiDifficulty = chosenDifficulty;
                        teamState.PlayerSettings.SetFromAiDifficulty(aiSettings, chosenDifficulty);
                    }

                    // Applied after the AI choice, so a forced faction wins over both the random
                    // faction and the neutral AI faction.
                    ForcedFaction forcedFaction = lobbyState.CurrentMap.ForcedFactions.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                    if (forcedFaction is not null)
                    {
                        teamState.FactionIndex = forcedFaction.Faction.FactionIndex;
                    }

                    ForcedPartnership forcedPartnership = lobbyState.CurrentMap.ForcedPartnerships.FirstOrDefault(x => x.Team == networkTeam.TeamID);
                    // NotForced keeps the team in its own partnership; any other value is cast to
                    // int and used as the partnership index.
                    if (forcedPartnership is not null && forcedPartnership.Partnership != ForcedPartnershipSetting.NotForced)
                    {
                        teamState.PartnershipIndex = (int)forcedPartnership.Partnership;
                    }

                    teamState.StoredName = name;
                    teamState.IsColorForced = color != TeamColor.Default;
                }
                else
                {
                    // Slots past the map's player count are cleared on the server but still get
                    // the empty default entry.
                    teamManager.ClearTeam(networkTeam.TeamID);
                }

                lobbyState.Teams.Add(teamState);
            }

            //Auto assign
            foreach (ILobbyTeamState teamState in lobbyState.Teams)
            {
                if (!teamState.IsColorForced)
                {
                    ITeam team = teamManager.Get(teamState.Id);

                    //Set a unique color
                    if (teamManager.All.Count(t => t.Color == team.Color) > 1)
                    {
                        int[] colors = _teamColorManifest.GetOwnedTeamColors();
                        for (int index = 0; index < colors.Length; ++index)
                        {
                            int c = colors[index];
                            if (teamManager.All.All(t => t.Color != c))
                            {
                                teamManager.SetColor(team.TeamID, c);
                                break;
                            }
                        }
                    }
                }
            }

            // All work happens before this single yield, so one MoveNext completes the assignment,
            // which the synchronous path in Create depends on.
            yield return null;
        }

        /// <summary>
        /// Builds the game's settings from the lobby choices last saved in preferences, with
        /// simultaneous turns following whether the game is online, and replaces any previous
        /// MapSettings on the lobby.
        /// </summary>
        private IEnumerator SetMapSettings(Fennelia.Networking.IGame game, ILobbyState lobbyState, Action<OnProgressPayload> onProgress)
        {
            onProgress?.Invoke(new OnProgressPayload()
            {
                LoadingText = _localizationHandler.GetText("Lobby/CreateLobby/SetMapSettings"),
                ProgressPercent = 0.9f
            });

            // Stored ints are cast straight to the enums. Missing keys give Normal multipliers, a
            // wielder cap of 0, and the map's HostileGrowthPercentage cast to HostileGrowthSpeed;
            // every other field keeps its MapSettings default, including a fresh random seed.
            MapSettings mapSettings = new MapSettings()
            {
                SimultaneousTurns = game.isOnline,
                
                ResourcesMultiplier = (DefaultMultiplier) PlayerPrefs.GetInt(ResourceSaveKey, (int) DefaultMultiplier.Normal),
                DwellingMultiplier = (DefaultMultiplier) PlayerPrefs.GetInt(DwellingMultiplierSaveKey, (int) DefaultMultiplier.Normal),
                WielderCap = PlayerPrefs.GetInt(WielderCapSaveKey, 0),
                HostileGrowthRate =
                    (HostileGrowthSpeed) PlayerPrefs.GetInt(HostileGrowthRateSaveKey,
                        (int) lobbyState.CurrentMap.HostileGrowthPercentage)
            };

            lobbyState.MapSettings = mapSettings;

            yield return null;
        }
    }
}
