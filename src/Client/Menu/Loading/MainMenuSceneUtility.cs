/*
 * Keeps in static fields which main menu scene type to open and which extra DI bindings go with
 * it, written by SceneLoader before a main menu load and read through the getters. It also
 * classifies scene types as main menu overlays, wraps a scene type for serialization as a return
 * target, and defines SceneLoaderOptions with preset factories for the loading screen, input
 * requirement, auto-close timer and initial-scene flag.
 */
using System;
using Zenject;

namespace SongsOfConquest.Client.Menu.Loading
{
    public static class MainMenuSceneUtility
    {
        /// <summary>
        /// Static, so the choice survives scene loads and stays until the next SetMainMenuSceneType
        /// call.
        /// </summary>
        private static MainMenuSceneType _mainMenuOverlayToLoad = MainMenuSceneType.MainMenu;
        private static Action<DiContainer> _extraBindingsForOverlay = null;
        /// <summary>
        /// Overwrites both values together; passing null clears the extra bindings.
        /// </summary>
        public static void SetMainMenuSceneType(MainMenuSceneType sceneType, Action<DiContainer> extraBindingsForOverlay)
        {
            _mainMenuOverlayToLoad = sceneType;
            _extraBindingsForOverlay = extraBindingsForOverlay;
        }
        public static MainMenuSceneType GetMainMenuSceneType()
        {
            return _mainMenuOverlayToLoad;
        }
        public static Action<DiContainer> GetExtraBindingsForOverlay()
        {
            return _extraBindingsForOverlay;
        }
        /// <summary>
        /// True for the listed types, None included; every other value returns false.
        /// </summary>
        public static bool IsMainMenuOverlayScene(MainMenuSceneType sceneType)
        {
            switch (sceneType)
            {
                case MainMenuSceneType.None:
                case MainMenuSceneType.MainMenu:
                case MainMenuSceneType.Credits:
                case MainMenuSceneType.Campaign:
                case MainMenuSceneType.OnlineGameList:
                case MainMenuSceneType.PlayerStats:
                case MainMenuSceneType.CustomCampaign:
                case MainMenuSceneType.AdventureLobby:
                case MainMenuSceneType.CampaignMap:
                    return true;
            }

            return false;
        }
    }

    [Serializable]
    public struct ReturnScene
    {
        public MainMenuSceneType type;

        public ReturnScene(MainMenuSceneType type)
        {
            this.type = type;
        }
    }

    public class SceneLoaderOptions
    {
        // Requires player to press any button to proceed
        public bool RequireInputToContinue;

        // Always plays for a few seconds
        public bool UseAutoCloseTimer;

        // Like during boot up
        public bool UseLoadingScreen = true;
        /// <summary>
        /// SceneLoader copies this into its static IsInitialScene at the start of every load; only
        /// the FromSplashScreen preset sets it.
        /// </summary>
        public bool IsInitialScene;

        /// <summary>
        /// Each preset builds a new instance on every access, so callers may change the result
        /// without affecting later calls.
        /// </summary>
        public static SceneLoaderOptions LoadingScreen => new SceneLoaderOptions
        {
            UseLoadingScreen = true,
            RequireInputToContinue = false,
            UseAutoCloseTimer = false,
        };

        // With nothing
        public static SceneLoaderOptions NoLoadingScreen => new SceneLoaderOptions
        {
            UseLoadingScreen = false,
            RequireInputToContinue = false,
            UseAutoCloseTimer = false,
        };

        // With nothing
        public static SceneLoaderOptions FromSplashScreen => new SceneLoaderOptions
        {
            UseLoadingScreen = false,
            RequireInputToContinue = false,
            UseAutoCloseTimer = false,
            IsInitialScene = true
        };
    }
}
