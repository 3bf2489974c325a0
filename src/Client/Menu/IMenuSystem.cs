/*
 * Declares the menu system the client goes through for menus, popups, scene changes and game-state
 * syncing. IMenuSystemManager holds a main IMenuSystem and an adventure menu system, each filled
 * by its own Set overload and read through Main and AdventureMenusystem. IMenuSystem extends
 * IPopup, so message, question and input popups come with it, and it exposes localization and the
 * scene loader beside menu opening, confirmations, pause, options, codex and game abandonment.
 */
using System;
using UnityEngine;

using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Client.Adventure;
using Zenject;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common;
using SongsOfConquest.Client.InputManagement;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Set is overloaded by argument type, so one method name fills either slot.
    /// </summary>
    public interface IMenuSystemManager
    {
        public void Set(IMenuSystem menuSystem);
        public void Set(IAdventureMenuSystem adventureMenuSystem);
        public IMenuSystem Main { get; }
        public IAdventureMenuSystem AdventureMenusystem { get; }
    }
    public interface IMenuSystem : IPopup
    {
        public ILocalizationHandler Localization { get; }
        public ISceneLoader SceneLoader { get; }
        /// <summary>
        /// Menus are opened and checked by type, and T must implement IMenu.
        /// </summary>
        void OpenMenu<T>() where T : IMenu;
        public void CloseMenu();
        /// <summary>
        /// Resolves asynchronously to a bool; takes title and description keys and a screen
        /// position, animates up by default and uses InputLevel.Other unless another level is
        /// passed.
        /// </summary>
        Async<bool> ShowConfirmPopup(string titleKey, string descriptionKey, Vector2 screenPosition, bool animateUp = true, InputLevel inputLevel = InputLevel.Other);
        public void ShowOptions();
        public void ShowLoadGame(AdventureGameMode gameMode = AdventureGameMode.Skirmish);
        public void ShowPause(bool animate = false);
        public void ShowBugReporter(bool wasAutomatic);
        public Async ShowCodex();
        public void HideCodex();
        public void ShowGamepadControls();

        public bool IsOpen<T>() where T : IMenu;

        public void QuitApplication();

        /// <summary>
        /// Both overloads take an optional Action&lt;DiContainer&gt; for extra bindings, null by
        /// default; one targets a main-menu scene, the other a general SceneType.
        /// </summary>
        public void AbandonGame(IGame game, MainMenuSceneType nextScene, System.Action<DiContainer> extraBindings = null);
        public void AbandonGame(IGame game, SceneType nextScene, System.Action<DiContainer> extraBindings = null);
        public Action OnMenuOpen { get; set; }
        public Action OnMenuClosed { get; set; }

        /// <summary>
        /// Adventure sync also takes battle state and map settings, with the main faction
        /// defaulting to FactionTypes.None; battle sync takes a GameMode instead.
        /// </summary>
        public void SyncAdventureState(bool isForceResync, bool isInBattle, IGame game, NetworkLocation networkLocation, MapSettings mapSettings, FactionTypes mainFaction = FactionTypes.None);
        public void SyncBattleState(bool isForceResync, IGame game, NetworkLocation networkLocation, GameMode gameMode);

        public void HidePause();
        public void CloseOptions();
        public void RestartCampaignMission();
        /// <summary>
        /// Showing and hiding a blocking message both take an owner object.
        /// </summary>
        void ShowBlockingMessage(object owner, string header, string message);
        void HideBlockingMessage(object owner);
        bool IsCampaignValid();

        bool TryGetGameModeForCurrentGame(out AdventureGameMode gameMode);
    }
}
