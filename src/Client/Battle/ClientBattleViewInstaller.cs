using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Game;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    /// <summary>
    /// Binds the views of the battlefield in the battle scene: the cartography that draws the
    /// field, the troop views (a pool of troop view prefabs, each with its own context running the
    /// troop view installer) and their status panels, the view manager over them, and the battle
    /// camera controller on its rig. The battle facades they read are bound by the battle's own
    /// installer.
    /// </summary>
    public class ClientBattleViewInstaller : MonoInstaller<ClientBattleViewInstaller>
    {
        [SerializeField] private BattleTroopViewMonoContainer _troopViewPrefab;

        [SerializeField] private BattleTroopStatusPanel _statusPanelPrefab;

        [SerializeField] private AbstractCameraController.Settings _cameraSettings = new AbstractCameraController.Settings();

        public override void InstallBindings()
        {
            Container.Bind<CartographyManager.Settings>()
                     .FromInstance(new CartographyManager.Settings { offset = int2.zero, padding = int4.zero, GameMode = GameMode.Battle })
                     .AsSingle()
                     .WhenInjectedInto<CartographyManager>();
            Container.BindInterfacesAndSelfTo<CartographyManager>().AsSingle();

            Container.BindMemoryPool<BattleTroopViewMonoContainer, BattleTroopViewMonoContainer.Pool>()
                     .FromComponentInNewPrefab(_troopViewPrefab != null ? _troopViewPrefab.gameObject : CreateTroopViewPlaceholder());
            Container.BindMemoryPool<BattleTroopStatusPanel, BattleTroopStatusPanel.Pool>()
                     .FromComponentInNewPrefab(PlaceholderAssets.OrPlaceholderPrefab<BattleTroopStatusPanel>(_statusPanelPrefab != null ? _statusPanelPrefab.gameObject : null, "BattleTroopStatusPanel"));
            Container.BindInterfacesAndSelfTo<BattleViewManager>().AsSingle();

            // A rig or camera settings not assigned in the scene get a blank rig and the default
            // camera settings. The battle camera does not zoom.
            _cameraSettings.CameraRigTransform = PlaceholderAssets.OrPlaceholder(_cameraSettings.CameraRigTransform, "CameraRig");
            if (_cameraSettings.MouseKeyboard == null)
            {
                _cameraSettings.MouseKeyboard = ScriptableObject.CreateInstance<CameraSettings>();
            }
            if (_cameraSettings.Gamepad == null)
            {
                _cameraSettings.Gamepad = ScriptableObject.CreateInstance<CameraSettings>();
            }
            AbstractCameraController.Install<BattleCameraController>(Container, false, _cameraSettings);
        }

        /// <summary>
        /// A blank troop view prefab: its own context running the troop view installer, and the
        /// container the pool hands out.
        /// </summary>
        private static GameObject CreateTroopViewPlaceholder()
        {
            var prefab = new GameObject("BattleTroopView");
            prefab.SetActive(false);
            var context = prefab.AddComponent<GameObjectContext>();
            context.Installers = new List<MonoInstaller> { prefab.AddComponent<BattleTroopViewInstaller>() };
            prefab.AddComponent<BattleTroopViewMonoContainer>();
            return PlaceholderAssets.AsPrefab(prefab);
        }
    }
}
