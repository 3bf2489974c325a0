// The start: does the engine's part (scene contexts, installers, frame loop) and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using Newtonsoft.Json;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Host
{
    public static class Program
    {
        public const float FrameSeconds = 1f / 60f;

        public const string ShippedSave = "saves/Skirmish.sav";

        public const string ShippedMap = "Skirmish";

        public const string AdventureViewScene = "AdventureViewScene";

        private static UnityEngine.Events.UnityAction<Scene, LoadSceneMode> _sceneLoaded;

        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "new")
            {
                NewGame.Write(FindAssets(), Path.GetFullPath(args[1]));
                return 0;
            }
            var frames = args.Length > 0 ? int.Parse(args[0]) : 1;
            var assets = FindAssets();
            var game = args.Skip(1).ToArray();
            if (game.Length == 0 || game[0] is not ("new" or "random" or "campaign"))
            {
                game = new[] { game.Length > 0 ? Path.GetFullPath(game[0]) : Path.Combine(assets, ShippedSave) };
            }
            var contexts = Start(assets, game);
            // The game named was refused.
            if (!contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>().IsGameStarted)
            {
                Stop(contexts);
                return 1;
            }
            for (var frame = 0; frame < frames; frame++)
            {
                Frame(contexts);
            }
            Stop(contexts);
            Debug.Log($"Host: ran {frames} frame(s) and disposed.");
            return 0;
        }

        /// <summary>
        /// Runs the scenes of assets/host/scenes.json, loads the adventure's scene and begins the
        /// game named (SAVE | new MAP | random LAYOUT SEED | campaign NAME [LEVEL]) from the lobby.
        /// </summary>
        public static Dictionary<string, SceneContext> Start(string assets, params string[] game)
        {
            ImportResources(Path.Combine(assets, "Resources"));
            // The game's data folder is the assets folder the start was given.
            Application.dataPath = assets;
            var scenes = JsonConvert.DeserializeObject<List<HostScene>>(File.ReadAllText(Path.Combine(assets, "host", "scenes.json")));
            var contexts = new Dictionary<string, SceneContext>();
            SceneManager.sceneLoaded -= _sceneLoaded;
            // Each start begins in a new scene, as the engine starts.
            SceneManager.LoadSceneAsync("Main");
            _sceneLoaded = (loaded, mode) => Run(scenes.Where(scene => scene.Scene == loaded.name), contexts, assets, loaded);
            SceneManager.sceneLoaded += _sceneLoaded;
            Run(scenes.Where(scene => scene.Scene == null), contexts, assets, SceneManager.GetActiveScene());
            // The start's scenes live on as the engine's project context does.
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                UnityEngine.Object.DontDestroyOnLoad(root);
            }
            // The adventure's load completes once the game's view is built, as the game's loader
            // waits for its scene's loading.
            var waiter = contexts["Client"].Container.Resolve<ISceneLoadingWaiter>();
            var gameLoaded = new Async();
            waiter.WaitFor(gameLoaded, "Loading the game");
            var load = contexts["Project"].Container.Resolve<ISceneLoader>().Load(SceneType.Adventure, SceneLoaderOptions.NoLoadingScreen, container => container.BindInstance(waiter));
            if (game.Length > 0)
            {
                Lobby.Begin(contexts, game);
            }
            gameLoaded.Complete();
            Lobby.Until(contexts, () => load.IsCompleted);
            return contexts;
        }

        private static void Run(IEnumerable<HostScene> scenes, Dictionary<string, SceneContext> contexts, string assets, Scene owner)
        {
            foreach (var scene in scenes)
            {
                var parent = scene.Parent == null ? null : contexts[scene.Parent].Container;
                var context = SceneContext.Create(parent);
                context.name = scene.Name;
                // The scene holds its contexts and their installers, as in the engine: unloading it destroys them.
                SceneManager.MoveGameObjectToScene(context.gameObject, owner);
                var installMethods = new List<Action<DiContainer>>();
                var monoInstallers = new List<MonoInstaller>();
                var assetInstallers = new List<ScriptableObjectInstaller>();
                foreach (var name in scene.Installers)
                {
                    var type = FindInstaller(name);
                    if (type == null)
                    {
                        Debug.Log($"Host: {scene.Name}: installer {name} is not in the build.");
                        continue;
                    }
                    if (typeof(MonoInstaller).IsAssignableFrom(type))
                    {
                        var installer = new GameObject(name);
                        SceneManager.MoveGameObjectToScene(installer, owner);
                        monoInstallers.Add((MonoInstaller)Apply(installer.AddComponent(type), assets));
                    }
                    else if (typeof(ScriptableObjectInstaller).IsAssignableFrom(type))
                    {
                        assetInstallers.Add((ScriptableObjectInstaller)Apply(ScriptableObject.CreateInstance(type), assets));
                    }
                    else
                    {
                        installMethods.Add(container => ((InstallerBase)container.Instantiate(type)).InstallBindings());
                    }
                }
                context.Installers = monoInstallers;
                context.ScriptableObjectInstallers = assetInstallers;
                Debug.Log($"Host: {scene.Name}: installing {monoInstallers.Count + assetInstallers.Count + installMethods.Count} installer(s).");
                context.Run(installMethods.ToArray());
                contexts[scene.Name] = context;
            }
        }

        /// <summary>
        /// Sets the server's adventure up from a saved game (or the new game made) and starts it on
        /// every peer.
        /// </summary>
        internal static void LoadGame(Dictionary<string, SceneContext> contexts, string save, SetupReason reason, string from)
        {
            var adventure = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            if (save != null)
            {
                adventure.Deserialize(save);
            }
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            if (adventure.Level.GetTeamExplorationStates().Count == 0)
            {
                foreach (var team in adventure.Teams.All)
                {
                    adventure.Level.CreateExplorationForTeam(team.Id);
                }
                adventure.Level.InitialTeamExploration();
            }
            // The client has the state before the changes of the setup reach it.
            var synced = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>();
            var isSynced = false;
            client.OnResponseExecuted += response =>
            {
                if (response is SyncAdventureStateCommand.Response)
                {
                    isSynced = true;
                    Debug.Log($"Host: client synced: teams {string.Join(", ", synced.Teams.All.Select(team => team.Id))}, map {synced.Level.Width}x{synced.Level.Height}.");
                }
            };
            client.SendRequest(new RequestAdventureStateSyncCommand.Request(false));
            Lobby.Until(contexts, () => isSynced);
            adventure.OnSetup?.Invoke(reason);
            Debug.Log($"Host: set up the game from {from} ({reason}).");
            adventure.Commands.StartGame();
            Debug.Log($"Host: game started: {adventure.IsGameStarted}.");
            // The adventure's view is loaded once the state has reached the client, as the menu's sync loads it.
            SceneManager.LoadSceneAsync(AdventureViewScene, LoadSceneMode.Additive);
            client.SendRequest(new SyncAdventureStateCompleteCommand.Request());
        }

        public static void Frame(Dictionary<string, SceneContext> contexts)
        {
            // A frame runs on the engine's main thread: what it awaits resumes in a later frame.
            var outside = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(EngineLoop.MainThreadContext);
            try
            {
                EngineLoop.Tick(FrameSeconds);
                // The project's kernel ticks the kernels of the scenes under it.
                contexts["Project"].Tick();
                contexts["Project"].LateTick();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outside);
            }
        }

        public static void Stop(Dictionary<string, SceneContext> contexts)
        {
            foreach (var context in contexts.Values.Reverse())
            {
                context.Dispose();
            }
            // What the disposal destroyed is gone, as at the end of the engine's frame.
            EngineLoop.FlushDestroys();
        }

        public static string FindAssets()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var assets = Path.Combine(dir.FullName, "assets");
                if (Directory.Exists(Path.Combine(assets, "host")))
                {
                    return assets;
                }
            }
            throw new DirectoryNotFoundException("assets/host not found above " + AppContext.BaseDirectory);
        }

        /// <summary>
        /// Imports the files under assets/Resources as the engine imports its assets.
        /// </summary>
        private static void ImportResources(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            var dataAssets = new List<(UnityEngine.Object asset, string data)>();
            GameObject prefabs = null;
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                var path = Path.ChangeExtension(Path.GetRelativePath(folder, file), null).Replace('\\', '/');
                if (Resources.Load(path) != null)
                {
                    continue;
                }
                UnityEngine.Object asset;
                if (Path.GetExtension(file) == ".asset")
                {
                    // A data asset: {"type": "the asset class", "data": {its serialized fields}}.
                    var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
                    asset = ScriptableObject.CreateInstance(System.Reflection.Assembly.Load("Game").GetType((string)json["type"], true));
                    dataAssets.Add((asset, json["data"].ToString()));
                }
                else if (Path.GetExtension(file) == ".mat")
                {
                    // A material: the file names its shader.
                    asset = new Material(Shader.Find(File.ReadAllText(file).Trim()));
                }
                else if (Path.GetExtension(file) == ".png")
                {
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(File.ReadAllBytes(file));
                    asset = texture;
                }
                else if (Path.GetExtension(file) == ".bytes")
                {
                    asset = new TextAsset(File.ReadAllBytes(file));
                }
                else if (Path.GetExtension(file) == ".prefab")
                {
                    // A blank object carrying the components the file names, under an inactive holder.
                    if (prefabs == null)
                    {
                        prefabs = new GameObject("Prefabs");
                        prefabs.SetActive(false);
                        UnityEngine.Object.DontDestroyOnLoad(prefabs);
                    }
                    var prefab = new GameObject();
                    prefab.transform.SetParent(prefabs.transform, false);
                    foreach (var line in File.ReadAllLines(file).Where(line => line.Trim().Length > 0))
                    {
                        AddPrefabComponent(prefab, line);
                    }
                    asset = prefab;
                }
                else
                {
                    asset = new TextAsset(File.ReadAllText(file));
                }
                asset.name = Path.GetFileName(path);
                Resources.Register(path, asset);
            }
            // Filled once all are registered, so a reference to another asset (its path) resolves.
            foreach (var (asset, data) in dataAssets)
            {
                JsonUtility.FromJsonOverwrite(data, asset);
            }
        }

        /// <summary>
        /// A line "Type" adds the component to the prefab; "field: Type" adds it to a child named
        /// field, to which that field of the parent's components refers (or which a list field
        /// holds); "a/b: Type" does so for child a's field b.
        /// </summary>
        private static void AddPrefabComponent(GameObject prefab, string line)
        {
            var parts = line.Split(':');
            var type = Type.GetType(parts[^1].Trim()) ?? System.Reflection.Assembly.Load("Game").GetType(parts[^1].Trim(), true);
            if (parts.Length == 1)
            {
                prefab.AddComponent(type);
                return;
            }
            var parent = prefab;
            var child = prefab;
            var field = "";
            foreach (var name in parts[0].Trim().Split('/'))
            {
                parent = child;
                field = name;
                child = parent.transform.Find(name)?.gameObject;
                if (child == null)
                {
                    child = new GameObject(name);
                    child.transform.SetParent(parent.transform, false);
                }
            }
            var added = child.AddComponent(type);
            foreach (var component in parent.GetComponents<Component>())
            {
                for (var declaring = component.GetType(); declaring != null; declaring = declaring.BaseType)
                {
                    var info = declaring.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                    if (info != null)
                    {
                        if (info.GetValue(component) is System.Collections.IList list)
                        {
                            list.Add(added);
                        }
                        else
                        {
                            info.SetValue(component, added);
                        }
                    }
                }
            }
        }

        private static Type FindInstaller(string name)
        {
            return System.Reflection.Assembly.Load("Game").GetTypes()
                .FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(IInstaller).IsAssignableFrom(t));
        }

        /// <summary>
        /// Fills an installer's serialized fields from assets/installers/Name.json, as the engine
        /// loads a scene's or an asset's serialized data.
        /// </summary>
        private static UnityEngine.Object Apply(UnityEngine.Object installer, string assets)
        {
            var file = Path.Combine(assets, "installers", installer.GetType().Name + ".json");
            if (File.Exists(file))
            {
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), installer);
            }
            return installer;
        }

        private class HostScene
        {
            public string Name;
            public string Parent;
            public string Scene;
            public List<string> Installers = new List<string>();
        }
    }
}
