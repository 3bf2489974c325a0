// The lobby as the missing host-game screen runs it, and the game begun from it when it is ready.
using System.Collections.Generic;
using System.Linq;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Server;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace Host
{
    public static class Lobby
    {
        /// <summary>
        /// game: SAVE | new MAP | random LAYOUT SEED | campaign NAME [LEVEL]. The lobby is made
        /// and the local client seated and readied; the game begins once the lobby is ready.
        /// </summary>
        public static void Begin(Dictionary<string, SceneContext> contexts, string[] game)
        {
            // Open returns the start info for a new map, random map or campaign, and null for a
            // save, in which case it sets save to the save's text instead; the pair tells the
            // modes apart, and null for both means Open refused the request.
            var startInfo = Open(contexts, game, out var save);
            // A name the game does not offer was refused: no game begins.
            if (startInfo == null && save == null)
            {
                return;
            }
            var lobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
            // A campaign's start info carries its identifier; any other mode leaves campaign null,
            // so the seat below falls back to Arleon.
            var campaign = startInfo?.Campaign == null ? null : contexts["Project"].Container.Resolve<ICampaignManifest>().GetCampaign(startInfo.Campaign.CampaignIdentifier);
            TakeSeat(contexts, campaign?.Faction ?? FactionTypes.Arleon, "Player");
            // Seats the map leaves open go to the computer.
            foreach (var seat in Seats(lobby).Where(seat => seat.AiMode == AiMode.Off && !lobby.HasClient(seat.Id)))
            {
                // The seat's existing AI difficulty is kept; only the mode flips, so each map seat
                // without a human client is played by the computer.
                lobby.Commands.SetAiMode(seat.Id, AiMode.On, seat.AiDifficulty);
            }
            // Readying comes after every seat has an owner, because the server's lobby counts a
            // seat as ready to start only once it is settled.
            lobby.Commands.SetReady(lobby.LocalClientId, true);
            var server = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            // Waits on the server's view rather than the client's, since the server builds the
            // game; the handshake must be back to None so no lobby command is still in flight.
            Until(contexts, () => server.HandshakeState == LobbyHandshakeState.None && Seats(server).All(seat => seat.IsReadyToStart));
            // Logs each seat's team, its name, its faction (FactionIndexRandom is shown as Random)
            // and whether a client or the AI holds it.
            UnityEngine.Debug.Log($"Host: lobby ready on {server.CurrentMap.Name}: {string.Join(", ", Seats(server).Select(seat => $"team {seat.Id} {seat.StoredName} ({(seat.FactionIndex == LobbyPlayerSettings.FactionIndexRandom ? "Random" : ((FactionTypes)seat.FactionIndex).ToString())}, {(server.HasClient(seat.Id) ? "client" : "AI")})"))}.");
            if (save == null)
            {
                // Only a new game needs building here; a save already holds its adventure and is
                // deserialized by LoadGame.
                NewGame(contexts, startInfo);
            }
            // The arguments are joined back into one string, so the log names the game as it was
            // asked for, e.g. "campaign NAME LEVEL".
            Program.LoadGame(contexts, save, save == null ? SetupReason.NewGame : SetupReason.LoadGame, string.Join(" ", game));
        }

        /// <summary>
        /// Makes the lobby for the map or the save chosen, hands it to the server's lobby and
        /// syncs the client's; gives the start info of a new game, or the save read (neither for a
        /// locked or unknown campaign level, campaign or layout, which it refuses).
        /// </summary>
        public static LevelStartInfo Open(Dictionary<string, SceneContext> contexts, string[] game, out string save)
        {
            var project = contexts["Project"].Container;
            var server = contexts["Server"].Container;
            var factory = server.Resolve<ILobbyStateFactory>();
            var network = server.Resolve<IGame>();
            var json = project.Resolve<IJsonSerializer>();
            // Skirmish is the default mode; only the campaign branch changes it, and the save
            // branch drops the start info.
            var startInfo = new LevelStartInfo { Mode = AdventureGameMode.Skirmish };
            Async<LobbyState> created;
            save = null;
            // game[0] picks the mode; any word but new, random or campaign is read as a save path
            // under the primary user.
            switch (game[0])
            {
                case "new":
                    // For a new map, the name doubles as the path of an internal adventure level.
                    created = factory.Create(network, new MapProviderData { name = game[1], path = game[1], type = MapProviderType.Internal, levelType = LevelType.Adventure });
                    break;
                case "random":
                    // The lobby opens on its default map; the host then picks the random map.
                    created = factory.Create(network, null);
                    break;
                case "campaign":
                    var handler = project.Resolve<ICampaignStateHandler>();
                    // createIfNotExist lets a campaign that has never been played get a state; a
                    // null state here means the manifest does not know the name.
                    var campaignState = Until(contexts, handler.Get(game[1], createIfNotExist: true));
                    var manifest = project.Resolve<ICampaignManifest>();
                    if (campaignState == null)
                    {
                        return Refuse($"Host: there is no campaign {game[1]}; the campaigns are {string.Join(", ", manifest.GetAllCampaignIdentifiers())}.");
                    }
                    var definition = manifest.GetCampaign(game[1]);
                    // Only an open level begins, as the campaign screen offers only those.
                    var open = campaignState.Levels.Where(l => !l.IsLocked).ToList();
                    // With a level given, it must match an open level's identifier; without one,
                    // the first open level not yet completed is taken, e.g. levels A (completed),
                    // B (open) and C (locked) give B.
                    var level = open.FirstOrDefault(l => game.Length > 2 ? l.Identifier == game[2] : !l.IsCompleted);
                    if (level == null)
                    {
                        return Refuse($"Host: campaign {game[1]} has no open level {(game.Length > 2 ? game[2] : "left to play")}; its open levels are {string.Join(", ", open.Select(l => l.Identifier))}.");
                    }
                    // Single throws unless the definition has exactly one map with the level's
                    // identifier.
                    var map = definition.Maps.Single(m => m.Identifier == level.Identifier);
                    startInfo.Mode = AdventureGameMode.Campaign;
                    // The provider data depends on the campaign's stored difficulty, and the lobby
                    // below is created from that same data.
                    startInfo.MapProviderData = definition.GetProviderData(map, campaignState.Difficulty);
                    // The transferred commanders, variables and wallets carry the level's
                    // inherited state into the start info that NewGame hands to the adventure.
                    startInfo.Campaign = new CampaignStartInfo
                    {
                        CampaignIdentifier = definition.Identifier,
                        CampaignLevelIdentifier = level.Identifier,
                        CampaignDifficulty = campaignState.Difficulty,
                        TransferredCommanders = level.TransferredCommanders,
                        TransferredVariables = level.TransferredVariables,
                        TransferredWallets = level.TransferredWallets,
                    };
                    created = factory.Create(network, startInfo.MapProviderData);
                    break;
                default:
                    // Blocks frame by frame until the raw file and its metadata are read.
                    var read = Until(contexts, project.Resolve<ILocalFileSerializer>().LoadRaw(FileSystemPath.ForPrimaryUser(game[0])));
                    save = read.File;
                    // A save without metadata gets freshly created metadata, so the lobby can
                    // still be built from the adventure state alone.
                    var metadata = read.Metadata == null ? SaveGameMetadata.Create() : json.FromJson<SaveGameMetadata>(read.Metadata);
                    created = factory.Create(network, metadata, json.FromJson<AdventureState>(save));
                    // A null start info marks the game as a load for Begin.
                    startInfo = null;
                    break;
            }
            // Each branch only starts the creation; this waits for it, running frames.
            Until(contexts, () => created.IsCompleted);
            // Handed to the server's lobby as a synced one is handed to the client's.
            server.Resolve<IServerLobbyFacade>().Deserialize(json.ToJson(created.Result));
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var synced = false;
            // The lobby state can arrive in several parts; the flag is set only by the last, e.g.
            // part 3 of 3, and the |= keeps it set once it is true.
            client.OnResponseExecuted += response => synced |= response is SyncLobbyStateCommand.Response part && part.CurrentPart == part.TotalParts;
            client.SendRequest(new RequestLobbyStateSyncCommand.Request());
            Until(contexts, () => synced);
            // The random map is chosen only after the sync, since the client's lobby commands need
            // the client's lobby to exist.
            if (game[0] == "random")
            {
                var maps = new List<MapProviderData>();
                var provider = server.Resolve<IAdventureMapProvider>();
                Until(contexts, provider.GetRandomLevelsData(maps));
                // If MapProviderData is a value type, FirstOrDefault gives a default whose layout
                // does not match the name asked for, and the check below refuses it.
                var random = maps.FirstOrDefault(m => m.randomGeneratorLayout == game[1]);
                if (random.randomGeneratorLayout != game[1])
                {
                    return Refuse($"Host: there is no random layout {game[1]}; the layouts are {string.Join(", ", maps.Select(m => m.randomGeneratorLayout))}.");
                }
                // The seed is the third argument; uint.Parse throws if it is missing or not an
                // unsigned whole number.
                random.seed = uint.Parse(game[2]);
                var lobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
                lobby.Commands.SetNewMap(random, Until(contexts, provider.GetLevelMetadata(random)), new List<MiniMapPreviewStartingLocation>(), false);
                // The switch is done once the client's lobby reports a map of the Random type.
                Until(contexts, () => lobby.CurrentMapProviderData.type == MapProviderType.Random);
            }
            return startInfo;
        }

        private static LevelStartInfo Refuse(string message)
        {
            // Logged as an error, and the null return leads Begin to stop without a game.
            UnityEngine.Debug.LogError(message);
            return null;
        }

        /// <summary>
        /// The local client takes the first open human seat (unless the lobby gave it one), its
        /// faction and its name.
        /// </summary>
        public static void TakeSeat(Dictionary<string, SceneContext> contexts, FactionTypes faction, string name)
        {
            var lobby = contexts["Client"].Container.Resolve<IClientLobbyFacade>();
            // A lobby built from a save may already have seated the local client; its first seat
            // is then kept.
            var seat = lobby.GetForClient(lobby.LocalClientId).FirstOrDefault();
            if (seat == null)
            {
                // First throws if no living, non-AI seat is free of clients.
                seat = lobby.AllTeams.First(team => team.IsAlive && team.AiMode == AiMode.Off && !lobby.HasClient(team.Id));
                lobby.Commands.JoinTeam(seat.Id, lobby.LocalClientId);
            }
            // The client has the join's changes once its seat's faction is the server's.
            var server = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            // Waits on both the membership and the faction, so the faction check below compares
            // the settled value and not one the join is about to replace.
            Until(contexts, () => lobby.IsClientInTeam(seat.Id, lobby.LocalClientId) && seat.FactionIndex == server.GetTeamState(seat.Id).FactionIndex);
            // A lobby loading a save keeps the save's factions and names, so nothing is changed.
            if (lobby.StateType == LobbyStateType.Loading)
            {
                return;
            }
            // Set only when the faction differs, so no redundant command goes out.
            if (seat.FactionIndex != (int)faction)
            {
                lobby.Commands.SetFaction(seat.Id, (int)faction);
            }
            lobby.Commands.SetTeamName(seat.Id, name);
            // Waits until the seat itself shows the faction and name, i.e. until the commands have
            // come back from the server.
            Until(contexts, () => seat.FactionIndex == (int)faction && seat.StoredName == name);
        }

        private static IEnumerable<ILobbyTeamState> Seats(ICommonLobbyFacade lobby)
        {
            // Only living teams whose id falls below the map's player count are seats, e.g. ids 0
            // and 1 on a two-player map; others, such as the neutral team created later with id 8,
            // are left out.
            return lobby.AllTeams.Where(team => team.IsAlive && team.Id < lobby.CurrentMap.GetTotalPlayerCount());
        }

        /// <summary>
        /// The server's adventure from the ready lobby: its map through the map provider, a team
        /// per seat, the neutral team, the map's entities and the starting commanders.
        /// </summary>
        private static void NewGame(Dictionary<string, SceneContext> contexts, LevelStartInfo startInfo)
        {
            var container = contexts["ServerAdventure"].Container;
            var adventure = container.Resolve<IServerAdventureFacade>();
            var lobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            var factions = container.Resolve<IFactionLookup>();
            var seats = Seats(lobby).ToArray();
            // Random factions become concrete before the map is built, because GetLevel takes each
            // seat's faction.
            foreach (var seat in seats.Where(seat => seat.FactionIndex == LobbyPlayerSettings.FactionIndexRandom))
            {
                seat.FactionIndex = factions.GetRandomFactionIndex();
            }
            // The lobby's current provider data replaces the start info's, so a random map uses
            // the layout and seed chosen in the lobby.
            startInfo.MapProviderData = lobby.CurrentMapProviderData;
            var map = Until(contexts, container.Resolve<IAdventureMapProvider>().GetLevel(startInfo.MapProviderData, seats.Select(seat => (FactionTypes)seat.FactionIndex).ToArray()));

            adventure.Level.ReplaceMap(map, true, false);
            adventure.Level.SetStartInfo(startInfo);
            adventure.SetGameMode(GameMode.Adventure);
            adventure.MapSettings = lobby.MapSettings;
            foreach (var seat in seats)
            {
                var resources = new TeamResourcesState();
                // The map's shared starting resources and the seat's own both go into the team's
                // resources.
                foreach (var resource in map.Contents.StartingResources.GetAllResources().Concat(seat.PlayerSettings.StartingResources))
                {
                    resources.AddResource(resource.Type, resource.Amount);
                }
                // The team colour comes from the server's network team for the seat, so it matches
                // the lobby.
                var team = adventure.Teams.Create(seat.Id, lobby.GetNetworkTeam(seat.Id).Color, seat.FactionIndex, seat.StoredName, resources, 9);
                // AI mode, difficulty and player settings copy the seat's lobby choices onto the
                // adventure team.
                team.AiMode = seat.AiMode;
                team.AiDifficulty = seat.AiDifficulty;
                team.PlayerSettings = seat.PlayerSettings;
            }
            // The last of the 16 colour rows is the neutral colour.
            adventure.Teams.Create(8, 15, (int)FactionTypes.Neutral, "Neutral", null, 9);
            // Seats sharing a partnership index form one partnership, e.g. seats 0 and 1 with
            // index 0 give {0: [0, 1]}.
            adventure.Teams.AddPartnershipStates(seats.GroupBy(seat => seat.PartnershipIndex).ToDictionary(partnership => partnership.Key, partnership => partnership.Select(seat => seat.Id).ToList()));
            container.Resolve<IAdventureState>().RoundData = adventure.CreateRoundData(TurnStyle.Strict);
            // Runs after the neutral team exists, so it also gets an exploration state.
            foreach (var team in adventure.Teams.All)
            {
                adventure.Level.CreateExplorationForTeam(team.Id);
            }

            foreach (var format in map.Contents.MapEntities)
            {
                var states = adventure.MapEntities.CreateAllStates(format, null);
                // The first state's starting team stands for every state the format creates.
                var startingTeam = states[0].GetComponentData<ClaimableComponentOverridableData>()?.StartingTeam;
                // -1 marks an entity with no starting team, or with an Unclaimed one; otherwise it
                // becomes the team's state id.
                var teamId = startingTeam == null || startingTeam.Team == StartingTeamType.Unclaimed ? -1 : adventure.Teams.GetTeamStateId(startingTeam);
                foreach (var state in states)
                {
                    if (state.TryGetComponentData(out ClaimableComponentOverridableData claimable))
                    {
                        claimable.StartingTeam = startingTeam;
                        claimable.ClaimedTeamId = teamId;
                        // An entity nobody starts with counts the neutral team as its original
                        // owner.
                        claimable.OriginalOwnerTeamId = teamId == -1 ? adventure.Teams.GetNeutralTeamId : teamId;
                    }
                    adventure.MapEntities.AddState(state);
                }
            }
            var difficulty = container.Resolve<IAiAdventureDifficultySettings>();
            var wielders = container.Resolve<IWielderLookup>();
            // Spawn points with a negative team id belong to no team and get no commander; ToList
            // takes the points before any commander is added.
            foreach (var spawnPoint in adventure.Level.GetSpawnPoints(CommanderSpawnPointType.Automatic).Where(spawnPoint => spawnPoint.TeamId >= 0).ToList())
            {
                // A camp that names no commander spawns the seat's, or one of its faction's.
                var commander = spawnPoint.CommanderReference;
                if (string.IsNullOrEmpty(commander.Name) || commander == CommanderReference.Random)
                {
                    commander = lobby.GetTeamState(spawnPoint.TeamId).StartingCommander;
                }
                // isRandom is passed to the creation, so a commander picked at random can be
                // treated as such.
                var isRandom = commander == CommanderReference.Random;
                if (isRandom)
                {
                    // Random picks one of the wielders of the team's faction.
                    commander = new CommanderReference(wielders.GetByFaction(adventure.Teams.Get(spawnPoint.TeamId).FactionIndex).ToList().Random());
                }
                var payload = adventure.Commanders.CreateStartingCommanderInFull(commander, spawnPoint, difficulty, isRandom);
                adventure.Commanders.Add(payload.commander);
                // The commander's artifacts and troops are added alongside it in the adventure.
                payload.artifacts.ForEach(adventure.Artifacts.Add);
                payload.troops.ForEach(adventure.Troops.Add);
            }
            // Runs only after the entities and the commanders have been added.
            adventure.Level.InitialTeamExploration();
            // Started, with its map's caches and regions built, as a loaded save's game is.
            adventure.IsGameStarted = true;
            adventure.Level.ReplaceMap(map, false);
        }

        /// <summary>
        /// Runs the start's frames until done.
        /// </summary>
        internal static void Until(Dictionary<string, SceneContext> contexts, System.Func<bool> done)
        {
            // Spins with no limit, running a frame each pass; every wait relies on the frames to
            // move the game along, and the check comes first, so nothing runs if the condition
            // already holds.
            while (!done())
            {
                Program.Frame(contexts);
            }
        }

        private static T Until<T>(Dictionary<string, SceneContext> contexts, Async<T> async)
        {
            Until(contexts, () => async.IsCompleted);
            // Read only after IsCompleted, so the result exists.
            return async.Result;
        }

        private static T Until<T>(Dictionary<string, SceneContext> contexts, UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            Until(contexts, () => awaiter.IsCompleted);
            // GetResult rethrows any exception of the task, so failures surface here and not in a
            // later frame.
            return awaiter.GetResult();
        }

        internal static void Until(Dictionary<string, SceneContext> contexts, UniTask task)
        {
            var awaiter = task.GetAwaiter();
            Until(contexts, () => awaiter.IsCompleted);
            // The result is read only to rethrow any failure of the task.
            awaiter.GetResult();
        }
    }
}
