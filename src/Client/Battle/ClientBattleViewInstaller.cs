using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.Battle.MapEntities;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Entities.Battle;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Game;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    /// <summary>
    /// Binds the views of the battlefield in the battle scene and the battle camera.
    /// </summary>
    public class ClientBattleViewInstaller : MonoInstaller<ClientBattleViewInstaller>
    {
        [SerializeField] private BattleTroopViewMonoContainer _troopViewPrefab;

        [SerializeField] private BattleTroopStatusPanel _statusPanelPrefab;

        [SerializeField] private BattleDamageIndicator _damageIndicatorPrefab;

        [SerializeField] private AttackTriggerIndicator _attackTriggerIndicatorPrefab;

        [SerializeField] private BattleMapEntityViewStatus _mapEntityStatusPrefab;

        [SerializeField] private SpecialEffectsManifest _specialEffectsManifest;

        [SerializeField] private GroundSpecialEffectMappings _groundEffectMappings;

        [SerializeField] private AbstractCameraController.Settings _cameraSettings = new AbstractCameraController.Settings();

        public override void InstallBindings()
        {
            // WhenInjectedInto limits these settings to the CartographyManager. A battle map uses
            // no offset and no padding.
            Container.Bind<CartographyManager.Settings>()
                     .FromInstance(new CartographyManager.Settings { offset = int2.zero, padding = int4.zero, GameMode = GameMode.Battle })
                     .AsSingle()
                     .WhenInjectedInto<CartographyManager>();
            Container.BindInterfacesAndSelfTo<CartographyManager>().AsSingle();

            // An unassigned troop view prefab gets a built placeholder with its own context, so
            // the pool still spawns views that run their installer.
            Container.BindMemoryPool<BattleTroopViewMonoContainer, BattleTroopViewMonoContainer.Pool>()
                     .FromComponentInNewPrefab(_troopViewPrefab != null ? _troopViewPrefab.gameObject : CreateTroopViewPlaceholder());
            Container.BindMemoryPool<BattleTroopStatusPanel, BattleTroopStatusPanel.Pool>()
                     .FromComponentInNewPrefab(PlaceholderAssets.OrPlaceholderPrefab<BattleTroopStatusPanel>(_statusPanelPrefab != null ? _statusPanelPrefab.gameObject : null, "BattleTroopStatusPanel"));
            Container.BindInterfacesAndSelfTo<BattleViewManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleGridProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleTroopMovementDetector>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleHudSignals>().AsSingle();
            Container.Bind<ISpecialEffectsManifest>().FromInstance(_specialEffectsManifest).AsSingle();
            Container.Bind<IGroundSpecialEffectMappings>().FromInstance(_groundEffectMappings).AsSingle();

            // The battle map's entities.
            Container.BindFactoryCustomInterface<IMapEntityView, MapEntityViewFactory, IMapEntityViewFactory>()
                     .To<MapEntityViewBehavior>().FromNewComponentOnNewGameObject();
            Container.BindInterfacesAndSelfTo<BattleMapEntityViewManager>().AsSingle();
            // Unassigned prefabs of status and indicator pools fall back to inactive placeholders
            // from PoolPrefab.
            Container.BindMemoryPool<BattleMapEntityViewStatus, BattleMapEntityViewStatus.Pool>()
                     .FromComponentInNewPrefab(PoolPrefab(_mapEntityStatusPrefab, "BattleMapEntityViewStatus"));
            Container.BindInterfacesAndSelfTo<BattleMapEntityViewStatusManager>().AsSingle();

            Container.BindInterfacesAndSelfTo<BattleSignals>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleTroopViewPuppetMaster>().AsSingle();
            var damageIndicatorPrefab = PoolPrefab(_damageIndicatorPrefab, "BattleDamageIndicator");
            // Only the placeholder needs the image; an assigned prefab brings its own. The
            // placeholder must have a child named skull, or this line throws.
            if (_damageIndicatorPrefab == null)
            {
                // The kills' skull is an image.
                damageIndicatorPrefab.transform.Find("skull").gameObject.AddComponent<UnityEngine.UI.Image>();
            }
            Container.BindMemoryPool<BattleDamageIndicator, BattleDamageIndicator.Pool>().FromComponentInNewPrefab(damageIndicatorPrefab);
            Container.BindMemoryPool<AttackTriggerIndicator, AttackTriggerIndicator.Pool>()
                     .FromComponentInNewPrefab(PoolPrefab(_attackTriggerIndicatorPrefab, "AttackTriggerIndicator"));
            Container.BindInterfacesAndSelfTo<BattleDamageNumberManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleEffectsSystem>().AsSingle();

            // A rig or camera settings not assigned in the scene get a blank rig and the defaults.
            _cameraSettings.CameraRigTransform = PlaceholderAssets.OrPlaceholder(_cameraSettings.CameraRigTransform, "CameraRig");
            // CreateInstance makes default settings that are never saved as assets and exist only
            // while the game runs.
            if (_cameraSettings.MouseKeyboard == null)
            {
                _cameraSettings.MouseKeyboard = ScriptableObject.CreateInstance<CameraSettings>();
            }
            if (_cameraSettings.Gamepad == null)
            {
                _cameraSettings.Gamepad = ScriptableObject.CreateInstance<CameraSettings>();
            }
            // Runs after the gaps are filled, so the controller gets a rig and both kinds of
            // settings.
            AbstractCameraController.Install<BattleCameraController>(Container, false, _cameraSettings);
        }

        /// <summary>
        /// The assigned prefab of a pool's items, or an inactive blank placeholder carrying a T.
        /// </summary>
        private static GameObject PoolPrefab<T>(T assigned, string name) where T : Component
        {
            if (assigned != null)
            {
                return assigned.gameObject;
            }
            var prefab = PlaceholderAssets.OrPlaceholderPrefab<T>(null, name);
            // Kept inactive, so copies made from it also start inactive until the pool turns them
            // on.
            prefab.SetActive(false);
            return prefab;
        }

        /// <summary>
        /// A blank troop view prefab with its own context running the troop view installer.
        /// </summary>
        private static GameObject CreateTroopViewPlaceholder()
        {
            var prefab = new GameObject("BattleTroopView");
            // Inactive while it is built, so the context and the installer do not start on a
            // half-built object.
            prefab.SetActive(false);
            var context = prefab.AddComponent<GameObjectContext>();
            var installer = prefab.AddComponent<BattleTroopViewInstaller>();
            installer.WorldTransform = new GameObject("WorldTransform").AddComponent<UnityTransform>();
            // With worldPositionStays false, each child keeps a zero local offset.
            // ContainerTransform sits under WorldTransform.
            installer.WorldTransform.transform.SetParent(prefab.transform, false);
            installer.ContainerTransform = new GameObject("ContainerTransform").AddComponent<UnityTransform>();
            installer.ContainerTransform.transform.SetParent(installer.WorldTransform.transform, false);
            // This context runs the installer on each copy made from the prefab.
            context.Installers = new List<MonoInstaller> { installer };
            prefab.AddComponent<BattleTroopViewMonoContainer>();
            return PlaceholderAssets.AsPrefab(prefab);
        }
    }
}
