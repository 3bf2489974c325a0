/*
 * Declares the scene loader: it loads a SceneType or a MainMenuSceneType with options and optional
 * extra DI bindings, can start an async operation with or without a loading screen, and exposes
 * its state, current scene, options and load progress. Callbacks report operation start and stop,
 * scene load start and completion, and state changes.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Utilities;
using System;
using Zenject;

namespace SongsOfConquest.Client.Menu.Loading
{

    public interface ISceneLoader
    {
        public Action<IAsyncOperation> OnOperationStarted { get; set; }
        public Action<IAsyncOperation> OnOperationStopped { get; set; }
        public Action OnSceneLoadStarted { get; set; }
        public Action OnSceneLoadCompleted { get; set; }
        public Action OnSceneLoaderStateChanged { get; set; }
        public SceneLoaderState State { get; }
        public SceneLoaderOptions CurrentSceneLoaderOptions { get; }
        public float CurrentSceneLoadProgress { get; }
        public SceneType Current { get; }
        Async Load(SceneType sceneType, SceneLoaderOptions options, Action<DiContainer> extraBindings = null);
        Async Load(MainMenuSceneType sceneType, SceneLoaderOptions options, Action<DiContainer> extraBindings = null);
        void StartAsyncOperation(Action<DiContainer> extraBindings, bool useLoadingScreen = true);
        string[] GetSceneLoadingMessages();
        void FinalizeLoading();
    }

    /// <summary>
    /// None is pinned to 0, so a default SceneLoaderState reads as None; the others follow as 1, 2
    /// and 3.
    /// </summary>
    public enum SceneLoaderState
    {
        None = 0,
        AsyncOperation,
        LoadingScene,
        WaitingForFinalization,
    }

    /// <summary>
    /// Online and Root share the values of OnlineGameList and MainMenu, so a switch cannot list an
    /// alias beside its target, and ToString on a shared value may print either name.
    /// </summary>
    public enum MainMenuSceneType
    {
        None,
        MainMenu,
        MapEditor,
        Mods,
        Credits,
        Campaign,
        OnlineGameList,
        Hotseat,
        Skirmish,
        PlayerStats,
        CustomCampaign,
        Battlegrounds,
        AdventureLobby,
        CampaignMap,
        Online = OnlineGameList,
        Root = MainMenu,
    }
}
