// The start: does the engine's part and no more. It creates the scene contexts the way the engine's
// scene context does, runs the project's installers that are in the build (their serialized settings
// read from assets/installers/<Installer>.json), resolves and initializes what they bind, runs the
// frame loop for the number of frames given on the command line, and disposes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace Host
{
    public static class Program
    {
        public const float FrameSeconds = 1f / 60f;

        public static int Main(string[] args)
        {
            var frames = args.Length > 0 ? int.Parse(args[0]) : 1;
            var contexts = Start(FindAssets());
            for (var frame = 0; frame < frames; frame++)
            {
                Frame(contexts);
            }
            Stop(contexts);
            Debug.Log($"Host: ran {frames} frame(s) and disposed.");
            return 0;
        }

        /// <summary>
        /// Runs the scenes of assets/host/scenes.json in order; a scene with a parent gets a child
        /// container of that scene's container.
        /// </summary>
        public static Dictionary<string, SceneContext> Start(string assets)
        {
            ImportResources(Path.Combine(assets, "Resources"));
            var scenes = JsonConvert.DeserializeObject<List<HostScene>>(File.ReadAllText(Path.Combine(assets, "host", "scenes.json")));
            var contexts = new Dictionary<string, SceneContext>();
            foreach (var scene in scenes)
            {
                var parent = scene.Parent == null ? null : contexts[scene.Parent].Container;
                var context = SceneContext.Create(parent);
                context.name = scene.Name;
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
                        monoInstallers.Add((MonoInstaller)Apply(new GameObject(name).AddComponent(type), assets));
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
            return contexts;
        }

        public static void Frame(Dictionary<string, SceneContext> contexts)
        {
            EngineLoop.Tick(FrameSeconds);
            foreach (var context in contexts.Values)
            {
                context.Tick();
            }
            foreach (var context in contexts.Values)
            {
                context.LateTick();
            }
        }

        public static void Stop(Dictionary<string, SceneContext> contexts)
        {
            foreach (var context in contexts.Values.Reverse())
            {
                context.Dispose();
            }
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
        /// Imports the files under assets/Resources as the engine imports its assets: data assets
        /// (.asset), materials (.mat), images as textures, other files as text assets (.bytes with
        /// their bytes as they are), each under its path without extension. An asset already
        /// registered under a path stays.
        /// </summary>
        private static void ImportResources(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            var dataAssets = new List<(UnityEngine.Object asset, string data)>();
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
            public List<string> Installers = new List<string>();
        }
    }
}
