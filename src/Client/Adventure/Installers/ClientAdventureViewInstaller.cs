/*
 * Wires the adventure map's view layer into the scene container: cartography, commander views,
 * camera, entity views, highlighting, cursor, grid and the human controller. Serialized references
 * left unassigned in the scene are filled with blank objects or new ScriptableObject instances, so
 * the bindings still resolve. Some services are resolved during installation itself, so the menu
 * manager, the HUD signals and the input manager must already be bound in this container or a
 * parent. The input mode is read once here, and that fixes whether the gamepad or the PC
 * controller is bound for the scene's lifetime.
 */
using Fennelia.Cartography;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Adventure.Map;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Entities.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Grid;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Menu.Cursor;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Installers
{
    /// <summary>
    /// Binds the views of the adventure map, its camera and the player's controller.
    /// </summary>
    public class ClientAdventureViewInstaller : MonoInstaller<ClientAdventureViewInstaller>
    {
        [SerializeField] private CommanderViewMonoContainer _commanderViewPrefab;

        [SerializeField] private AbstractCameraController.Settings _cameraSettings = new AbstractCameraController.Settings();

        /// <summary>
        /// The same value fills all four sides of the cartography padding vector.
        /// </summary>
        [SerializeField]
        [Tooltip("Tiles of background drawn around the playable map on each side.")]
        private int _mapPadding;

        [SerializeField] private GroundSpecialEffectMappings _groundSpecialEffectMappings;

        [SerializeField] private ClientAdventureColors _clientAdventureColors;

        [SerializeField] private MapEntityHighlightUtility.Settings _mapEntityHighlightSettings = new MapEntityHighlightUtility.Settings();

        [SerializeField] private BuildMapEntityActionProvider _smallBuildSiteActionProvider;
        [SerializeField] private BuildMapEntityActionProvider _mediumBuildSiteActionProvider;
        [SerializeField] private BuildMapEntityActionProvider _largeBuildSiteActionProvider;

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<SelectionHandler>().AsSingle();

            // These settings reach only CartographyManager; nothing else that asks for
            // CartographyManager.Settings gets a binding from here.
            Container.Bind<CartographyManager.Settings>()
                     .FromInstance(new CartographyManager.Settings { offset = int2.zero, padding = new int4(_mapPadding, _mapPadding, _mapPadding, _mapPadding), GameMode = GameMode.Adventure })
                     .AsSingle()
                     .WhenInjectedInto<CartographyManager>();
            Container.BindInterfacesAndSelfTo<CartographyManager>().AsSingle();

            Container.BindInterfacesAndSelfTo<CommanderViewPrefabLoader>().AsSingle();
            // Commander views come from a memory pool that instantiates new copies of the assigned
            // prefab.
            Container.BindMemoryPool<CommanderViewMonoContainer, CommanderViewMonoContainer.Pool>()
                     .FromComponentInNewPrefab(_commanderViewPrefab.gameObject);
            Container.BindInterfacesAndSelfTo<CommanderViewManager>().AsSingle();

            // A rig or camera settings not assigned in the scene get a blank rig and the defaults.
            if (_cameraSettings.CameraRigTransform == null)
            {
                var rig = PlaceholderAssets.OrPlaceholderPrefab<CameraZoomer>(null, "CameraRig");
                rig.AddComponent<UnityTransform>();
                // The order matters, because "swivel/stick" can be found only after stick has
                // moved under swivel, which gives swivel > stick > virtualCamera. Passing false
                // keeps each child's local position rather than its world position.
                rig.transform.Find("stick").SetParent(rig.transform.Find("swivel"), false);
                rig.transform.Find("virtualCamera").SetParent(rig.transform.Find("swivel/stick"), false);
                // NonLazy makes the container instantiate the rig when it starts, and only at that
                // point is the rig's UnityTransform written into the camera settings.
                Container.Bind<CameraZoomer>().FromComponentInNewPrefab(rig).AsSingle().NonLazy()
                         .OnInstantiated<CameraZoomer>((_, zoomer) => _cameraSettings.CameraRigTransform = zoomer.GetComponent<UnityTransform>());
            }
            if (_cameraSettings.MouseKeyboard == null)
            {
                _cameraSettings.MouseKeyboard = ScriptableObject.CreateInstance<CameraSettings>();
            }
            if (_cameraSettings.Gamepad == null)
            {
                _cameraSettings.Gamepad = ScriptableObject.CreateInstance<CameraSettings>();
            }
            // The controller is installed after the rig and the mouse-keyboard and gamepad
            // defaults are filled in, so neither input's CameraSettings is null when it gets them.
            AbstractCameraController.Install<AdventureCameraController>(Container, true, _cameraSettings);

            // The factory takes an int, a ushort and a grid position and builds each view through
            // MapEntityViewPrefabFactory; the interface binding below resolves to that same
            // factory.
            Container.BindFactory<int, ushort, Vector2Int, IMapEntityView, MapEntityViewFactory>().FromFactory<MapEntityViewPrefabFactory>();
            Container.Bind<IMapEntityViewFactory>().To<MapEntityViewFactory>().FromResolve();
            Container.BindInterfacesTo<AdventureMapEntityViewManager>().AsSingle();
            Container.BindInterfacesTo<CommanderMovementDetector>().AsSingle();

            // Scene objects nothing in the tree supplies.
            PlaceholderAssets.OrPlaceholder<EventSystem>(null, "EventSystem");
            Container.Bind<IMenuSystem>().FromInstance(PlaceholderAssets.Blank<IMenuSystem>()).AsSingle();
            Container.Bind<IAdventureMenuSystem>().FromInstance(PlaceholderAssets.Blank<IAdventureMenuSystem>()).AsSingle();
            // The menus register themselves with the manager, through which the map's components reach them.
            Container.Resolve<IMenuSystemManager>().Set(Container.Resolve<IMenuSystem>());
            Container.Resolve<IMenuSystemManager>().Set(Container.Resolve<IAdventureMenuSystem>());
            // The HUD sets how it hides and shows itself; the blank HUD has nothing to hide or show.
            Container.Resolve<IHUDActionSignals>().OnHideHud = () => { };
            Container.Resolve<IHUDActionSignals>().OnShowHud = () => { };
            Container.Bind<ICursorManager>().FromInstance(PlaceholderAssets.Blank<ICursorManager>()).AsSingle();
            Container.Bind<IGrid>().FromInstance(PlaceholderAssets.Blank<IGrid>()).AsSingle();
            Container.Bind<IPathRenderer>().FromInstance(PlaceholderAssets.Blank<IPathRenderer>()).AsSingle();
            Container.Bind<IGroundSpecialEffectMappings>().FromInstance(OrBlank(_groundSpecialEffectMappings)).AsSingle();
            Container.BindInstance(OrBlank(_clientAdventureColors));
            // An unassigned selection marker is taken from the object that OrPlaceholderPrefab
            // returns, before the settings instance is bound.
            if (_mapEntityHighlightSettings.MapEntitySelectionMarker == null)
            {
                _mapEntityHighlightSettings.MapEntitySelectionMarker = PlaceholderAssets.OrPlaceholderPrefab<MapEntitySelectionMarker>(null, "MapEntitySelectionMarker").GetComponent<MapEntitySelectionMarker>();
            }
            Container.BindInstance(_mapEntityHighlightSettings);

            Container.BindInterfacesTo<ObjectRaycaster>().AsSingle();
            Container.BindInterfacesTo<MapEntityHighlightUtility>().AsSingle();
            Container.BindInterfacesTo<CommanderHighlightUtility>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventurePathManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureHighlightManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureCursorManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureGridManager>().AsSingle();
            // Only gamepad mode binds a blank tooltip manager here; in the PC branch
            // IAdventureTooltipManager gets no binding from this installer.
            if (Container.Resolve<IInputManager>().CurrentInputMode == InputMode.Gamepad)
            {
                Container.Bind<IAdventureTooltipManager>().FromInstance(PlaceholderAssets.Blank<IAdventureTooltipManager>()).AsSingle();
                Container.BindInterfacesTo<GamepadHumanAdventureController>().AsSingle();
            }
            else
            {
                Container.BindInterfacesTo<PCHumanAdventureController>().AsSingle();
            }
            Container.BindInterfacesTo<AdventureHotkeys>().AsSingle();
            Container.BindInterfacesTo<DynamicAdventureSelector>().AsSingle();
            Container.BindInterfacesTo<CommanderCameraFollower>().AsSingle();

            Container.BindInterfacesAndSelfTo<AdventureSelectionSoundManager>().AsSingle();
            // These ids must match the ids used where the providers are injected; unassigned
            // providers become new instances.
            Container.Bind<BuildMapEntityActionProvider>().WithId("SmallBuildSiteActionProvider").FromInstance(OrBlank(_smallBuildSiteActionProvider));
            Container.Bind<BuildMapEntityActionProvider>().WithId("MediumBuildSiteActionProvider").FromInstance(OrBlank(_mediumBuildSiteActionProvider));
            Container.Bind<BuildMapEntityActionProvider>().WithId("LargeBuildSiteActionProvider").FromInstance(OrBlank(_largeBuildSiteActionProvider));
            CommonEndTurnProvider.InstallBindings(Container);
        }

        /// <summary>
        /// Unity's overloaded != treats a destroyed asset like null. Each call on a missing asset
        /// creates its own new instance, so two unassigned fields never share one.
        /// </summary>
        private static T OrBlank<T>(T assigned) where T : ScriptableObject
        {
            return assigned != null ? assigned : ScriptableObject.CreateInstance<T>();
        }
    }
}
