/*
 * Writes the running adventure game to save files and picks names and folders for manual, quick
 * and auto saves. Public save entry points choose a folder from the game mode and hand off to the
 * private SaveAs, which takes the adventure facade from the server context when this process hosts
 * and from the client context otherwise, serializes the game, attaches JSON metadata with an
 * optional minimap texture, writes a .sav file and raises OnGameSaved. Quick and auto save names
 * rotate through a numbered set bounded by client settings, reusing the oldest file once full.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Gamestate;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Zenject;
using Cysharp.Threading.Tasks;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.Pool;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using Debug = UnityEngine.Debug;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Describes one existing save as listed by GameSaverUtilities; SaveName and DirectoryName let
    /// SaveAs write to the same place again, and LastWriteTime decides which save is reused when a
    /// rotating set is full.
    /// </summary>
    public class LoadGameDefinition
    {
        public string SavePath;
        public string SaveName;
        public string DirectoryName;
        public DateTime LastWriteTime;
        public bool Corrupt;
    }

    public class GameSaver : IGameSaver
    {
        readonly ILocalFileSerializer _fileSerializer;
        readonly ILavaNetManager _lavanetManager;
        readonly IJsonSerializer _jsonSerializer;
        readonly IClientSettings _clientSettings;

        /// <summary>
        /// Raised after a completed write by SaveAs and AutoSaveOnCampaignWin; not raised when a
        /// save throws.
        /// </summary>
        public Action OnGameSaved { get; set; }

        [Inject]
        public GameSaver(ILocalFileSerializer fileSerializer, ILavaNetManager lavanetManager, IJsonSerializer jsonSerializer, IClientSettings clientSettings)
        {
            _fileSerializer = fileSerializer;
            _lavanetManager = lavanetManager;
            _jsonSerializer = jsonSerializer;
            _clientSettings = clientSettings;
        }

        /// <summary>
        /// Manual saves: skirmish and campaign share the root folder, while online and hotseat get
        /// their own subfolders. A null or empty name ends up as the level's file name.
        /// </summary>
        public async UniTask SaveAs(AdventureGameMode gameMode, string name, CancellationToken cancellationToken = default)
        {
            if (_lavanetManager.currentGame == null)
            {
                throw new InvalidOperationException("There is no active game");
            }

            string path;
            switch (gameMode)
            {
                case AdventureGameMode.Skirmish:
                    path = "Savegames";
                    break;
                case AdventureGameMode.Campaign:
                    path = "Savegames";
                    break;
                case AdventureGameMode.Online:
                    path = "Savegames/Online";
                    break;
                case AdventureGameMode.SkirmishHotseat:
                    path = "Savegames/Hotseat";
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unsupported network location {gameMode} for saving");
            }

            await SaveAs(name, path, cancellationToken);
        }

        /// <summary>
        /// Reuses an existing save's name and folder as the target.
        /// </summary>
        public UniTask SaveAs(LoadGameDefinition loadDef, CancellationToken cancellationToken = default)
        {
            return SaveAs(loadDef.SaveName, loadDef.DirectoryName, cancellationToken);
        }

        /// <summary>
        /// Errors during the write are logged and not rethrown, so callers never see a failed
        /// write; a missing name or an unsupported mode still throws before that point.
        /// </summary>
        public async UniTask AutoSave(AdventureGameMode gameMode, CancellationToken cancellationToken = default)
        {
            string name = await GetAutoSaveName(gameMode, cancellationToken);
            if (string.IsNullOrEmpty(name))
            {
                throw new InvalidOperationException("Failed to find a name for auto save! Cannot auto save!");
            }

            string path;
            switch (gameMode)
            {
                case AdventureGameMode.Skirmish:
                    path = "Savegames/Autosaves";
                    break;
                case AdventureGameMode.Campaign:
                    path = "Savegames/Autosaves";
                    break;
                case AdventureGameMode.Online:
                    path = "Savegames/Online/Autosaves";
                    break;
                case AdventureGameMode.SkirmishHotseat:
                    path = "Savegames/Hotseat/Autosaves";
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unsupported network location {gameMode} for autosaving");
            }
            try
            {
                await SaveAs(name, path, cancellationToken);
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed when auto saving: " + ex.Message);
            }
        }

        /// <summary>
        /// Used after a campaign map is won: the game must be a campaign and no longer started, and
        /// only metadata is written, with null passed in place of the game JSON.
        /// </summary>
        public async UniTask AutoSaveOnCampaignWin(CancellationToken cancellationToken = default)
        {
            string autoSaveName = await GetAutoSaveName(AdventureGameMode.Campaign, cancellationToken);
            if (string.IsNullOrEmpty(autoSaveName))
            {
                throw new InvalidOperationException("Failed to find a name for auto save! Cannot auto save!");
            }

            var game = _lavanetManager.currentGame;
            if (game == null)
            {
                throw new InvalidOperationException("There is no active game.");
            }

            // Only a hosting process with a live server reads the server-side state; every other
            // case uses the client context.
            bool isHost = game.isHosting && game.server != null;
            var facade = isHost
                ? game.server.Context.GetInstance<ICommonAdventureFacade>()
                : game.client.Context.GetInstance<ICommonAdventureFacade>();

            if (facade.Level.StartInfo.Mode != AdventureGameMode.Campaign)
            {
                throw new InvalidOperationException($"Attempted campaign map won auto save for game that is not a " +
                                                    $"campaign game (starting mode {facade.Level.StartInfo.Mode})");
            }
                
            if (facade.IsGameStarted)
            {
                throw new InvalidOperationException("Attempted campaign map won auto save for game that is still running");
            }
                
            var tex = await TryGetMinimapTexture(cancellationToken);
            await _fileSerializer.Save(
                null,
                "Savegames/Autosaves",
                autoSaveName,
                "sav",
                CreateMetadata(facade, tex),
                cancellationToken
            );

            OnGameSaved?.Invoke();
        }
        
        public byte[] SerializeForBugreport()
        {
            var game = _lavanetManager.currentGame;
            if (game == null || (game.server == null && game.client == null))
            {
                return Array.Empty<byte>();
            }

            // The server context is used when it exists and this process hosts, or when there is
            // no client at all; otherwise the client context is used. No game, no context or an
            // unstarted game yields an empty array instead of an exception.
            bool useServer = game.server != null && (game.isHosting || game.client == null);
            ICommonAdventureFacade facade = useServer
                ? game.server.Context.GetInstance<ICommonAdventureFacade>()
                : game.client.Context.GetInstance<ICommonAdventureFacade>();

            if (facade.IsGameStarted == false)
            {
                return Array.Empty<byte>();
            }

            string json = facade.Serialize();
            if (useServer)
            {
                game.server.Context.GetInstance<IBlackboard>();
            }
            
            // No minimap is passed, so the metadata's Minimap stays null and this path never
            // searches the scene.
            return _fileSerializer.SerializeAsByteArray(
                json, 
                CreateMetadata(facade)
            );
        }

        public async UniTask QuickSave(AdventureGameMode gameMode, CancellationToken cancellationToken = default)
        {
            // Online games cannot be quicksaved; only these three modes get past this check.
            if (gameMode is not (AdventureGameMode.Skirmish or AdventureGameMode.Campaign or AdventureGameMode.SkirmishHotseat))
            {
                throw new InvalidOperationException($"Tried to quicksave during unsupported gamemode {gameMode}");
            }

            string name = await GetQuickSaveName(gameMode, cancellationToken);
            string path;
            switch (gameMode)
            {
                case AdventureGameMode.Skirmish:
                    path = "Savegames/Quicksaves";
                    break;
                case AdventureGameMode.Campaign:
                    path = "Savegames/Quicksaves";
                    break;
                case AdventureGameMode.SkirmishHotseat:
                    path = "Savegames/Hotseat/Quicksaves";
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unsupported game mode {gameMode} for storing quicksaves");
            }

            await SaveAs(name, path, cancellationToken);
        }

        /// <summary>
        /// Shared by manual, quick and timed autosaves. The game JSON is captured before the
        /// minimap await, so state changes during that await are not in the written file.
        /// </summary>
        private async UniTask SaveAs(string name, string directoryName, CancellationToken cancellationToken)
        {
            var game = _lavanetManager.currentGame;
            if (game == null)
            {
                throw new InvalidOperationException("There is no active game");
            }

            bool isHost = game.isHosting && game.server != null;
            var facade = isHost
                ? game.server.Context.GetInstance<ICommonAdventureFacade>()
                : game.client.Context.GetInstance<ICommonAdventureFacade>();

            if (facade.IsGameStarted == false)
            {
                throw new InvalidOperationException("Game is not started");
            }

            string json = facade.Serialize();
            var tex = await TryGetMinimapTexture(cancellationToken);
            string metadata = CreateMetadata(facade, tex);

            // Null or empty names, including a null from GetQuickSaveName, fall back to the
            // level's file name.
            if (string.IsNullOrEmpty(name))
            {
                name = facade.Level.GetFileName();
            }
            
            await _fileSerializer.Save(
                json,
                directoryName,
                name,
                "sav",
                metadata,
                cancellationToken
            );

            OnGameSaved?.Invoke();
        }

        /// <summary>
        /// Attempt to get the minimap texture for use with matching save games, if possible.
        /// </summary>
        private async UniTask<Texture2D> TryGetMinimapTexture(CancellationToken cancellationToken)
        {
            // Uses the container of the first root object whose hierarchy holds a SceneContext; no
            // context, no IMinimapRetriever binding or a null retriever gives a null texture,
            // which CreateMetadata accepts.
            var scene = SceneManager.GetActiveScene();
            var roots = scene.GetRootGameObjects();
            DiContainer clientContainer = null;
            for (int i = 0; i < roots.Length; i++)
            {
                var sc = roots[i].GetComponentInChildren<SceneContext>();
                if (sc != null)
                {
                    clientContainer = sc.Container;
                    break;
                }
            }

            if (clientContainer != null && clientContainer.HasBinding<IMinimapRetriever>())
            {
                IMinimapRetriever mmRetriever = clientContainer.Resolve<IMinimapRetriever>();
                if (mmRetriever != null)
                {
                    return await mmRetriever.GenerateMinimapTexture().ToUniTask(cancellationToken: cancellationToken);
                }
            }

            return null;
        }
        
        private string CreateMetadata(ICommonAdventureFacade facade, Texture2D minimapTexture = null)
        {
            var metadata = SaveGameMetadata.Create();
            metadata.GameMode = facade.Level.StartInfo.Mode;

            // Counts only living, non-neutral teams.
            metadata.Players = facade.Teams.All.Count(x => x.IsAlive && x.GetIsNeutral() == false);

            // Adds one, so a CurrentRound of 0 is recorded as round 1.
            metadata.Round = facade.Teams.CurrentRound + 1;
            metadata.MapName = facade.Level.GetMap().Metadata.Name;
            metadata.MapPath = facade.Level.StartInfo.MapProviderData.path;
            // Only campaign games carry a campaign identifier; other modes record null.
            metadata.CampaignIdentifier = facade.Level.StartInfo.Mode == AdventureGameMode.Campaign 
                ? facade.Level.StartInfo.Campaign.CampaignIdentifier : null;
            metadata.Minimap = minimapTexture;

            return _jsonSerializer.ToJson(metadata);
        }

        private async UniTask<string> GetQuickSaveName(AdventureGameMode gameMode, CancellationToken cancellationToken)
        {
            if (_lavanetManager.currentGame == null)
            {
                throw new InvalidOperationException("There is no active game");
            }

            // The pooled list goes back to ListPool when usedNames is disposed at method exit, so
            // names must not be kept beyond this method.
            using var usedNames = ListPool<LoadGameDefinition>.Get(out var names);
            await GameSaverUtilities.ListQuickSaves(_fileSerializer, gameMode, names, cancellationToken);
            string name = string.Empty;
            // While fewer quicksaves exist than the configured amount, a new numbered name is
            // made; otherwise the oldest by LastWriteTime is reused.
            if (names.Count < _clientSettings.AmountOfQuickSaves)
            {
                int highestNumber = -1;
                foreach (var lgd in names)
                {
                    try
                    {
                        // Only the last character is parsed, so names ending in a non-digit are
                        // skipped. With QuickSave_0 and QuickSave_1 present the next name is
                        // QuickSave_2; with none, highestNumber stays -1 and the first is
                        // QuickSave_0. A two-digit name such as QuickSave_10 is read as 0.
                        int num = Int32.Parse(lgd.SaveName[^1..]);
                        if (num > highestNumber)
                        {
                            highestNumber = num;
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }

                name = $"QuickSave_{highestNumber + 1}";
            }
            else
            {
                // FirstOrDefault gives null only for an empty list, which here needs a configured
                // amount of 0 or less; SaveAs then uses the level's file name.
                name = names.OrderBy(x => x.LastWriteTime).FirstOrDefault()?.SaveName;
            }

            return name;
        }
        
        /// <summary>
        /// Same numbering and reuse rules as GetQuickSaveName, bounded by AmountOfAutoSavesPerLevel
        /// and listed through ListAutoSaves for the mode.
        /// </summary>
        private async UniTask<string> GetAutoSaveName(AdventureGameMode gameMode, CancellationToken cancellationToken)
        {
            using var usedNames = ListPool<LoadGameDefinition>.Get(out var names);
            await GameSaverUtilities.ListAutoSaves(_fileSerializer, gameMode, names, cancellationToken);
            string name = string.Empty;
            if (names.Count < _clientSettings.AmountOfAutoSavesPerLevel)
            {
                int highestNumber = -1;
                foreach (var lgd in names)
                {
                    try
                    {
                        int num = Int32.Parse(lgd.SaveName[^1..]);
                        if (num > highestNumber)
                        {
                            highestNumber = num;
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }

                name = $"AutoSave_{highestNumber + 1}";
            }
            else
            {
                // First throws on an empty list, which can only happen when the configured amount
                // is 0 or less; that exception comes before AutoSave's try block, so AutoSave does
                // not catch it.
                name = names.OrderBy(x => x.LastWriteTime).First().SaveName;
            }

            return name;
        }
    }
}
