using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Game;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Installers
{
    /// <summary>
    /// Binds the views of the adventure map in the adventure scene: the selection of the player,
    /// the cartography that draws the map (fed by the cartography installer), the commander views
    /// (a pool of commander view prefabs, each with its own context running the commander view
    /// installer) and the adventure camera controller on its rig. The adventure facades they read
    /// are bound by the adventure's own installer.
    /// </summary>
    public class ClientAdventureViewInstaller : MonoInstaller<ClientAdventureViewInstaller>
    {
        [SerializeField] private CommanderViewMonoContainer _commanderViewPrefab;

        [SerializeField] private AbstractCameraController.Settings _cameraSettings = new AbstractCameraController.Settings();

        [SerializeField]
        [Tooltip("Tiles of background drawn around the playable map on each side.")]
        private int _mapPadding;

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<SelectionHandler>().AsSingle();

            Container.Bind<CartographyManager.Settings>()
                     .FromInstance(new CartographyManager.Settings { offset = int2.zero, padding = new int4(_mapPadding, _mapPadding, _mapPadding, _mapPadding), GameMode = GameMode.Adventure })
                     .AsSingle()
                     .WhenInjectedInto<CartographyManager>();
            Container.BindInterfacesAndSelfTo<CartographyManager>().AsSingle();

            Container.BindInterfacesAndSelfTo<CommanderViewPrefabLoader>().AsSingle();
            Container.BindMemoryPool<CommanderViewMonoContainer, CommanderViewMonoContainer.Pool>()
                     .FromComponentInNewPrefab(_commanderViewPrefab != null ? _commanderViewPrefab.gameObject : CreateCommanderViewPlaceholder());
            Container.BindInterfacesAndSelfTo<CommanderViewManager>().AsSingle();

            // A rig or camera settings not assigned in the scene get a blank rig and the default
            // camera settings.
            _cameraSettings.CameraRigTransform = PlaceholderAssets.OrPlaceholder(_cameraSettings.CameraRigTransform, "CameraRig");
            if (_cameraSettings.MouseKeyboard == null)
            {
                _cameraSettings.MouseKeyboard = ScriptableObject.CreateInstance<CameraSettings>();
            }
            if (_cameraSettings.Gamepad == null)
            {
                _cameraSettings.Gamepad = ScriptableObject.CreateInstance<CameraSettings>();
            }
            AbstractCameraController.Install<AdventureCameraController>(Container, true, _cameraSettings);

            // The selection's sounds and the end of turn read the player's selection.
            Container.BindInterfacesAndSelfTo<AdventureSelectionSoundManager>().AsSingle();
            CommonEndTurnProvider.InstallBindings(Container);
        }

        /// <summary>
        /// A blank commander view prefab: its own context running the commander view installer,
        /// and the container the pool hands out.
        /// </summary>
        private static GameObject CreateCommanderViewPlaceholder()
        {
            var prefab = new GameObject("CommanderView");
            prefab.SetActive(false);
            var context = prefab.AddComponent<GameObjectContext>();
            context.Installers = new List<MonoInstaller> { prefab.AddComponent<CommanderViewInstaller>() };
            prefab.AddComponent<CommanderViewMonoContainer>();
            return PlaceholderAssets.AsPrefab(prefab);
        }
    }
}
