/*
 * Registers the random map generator and its data with a Zenject container, using assets assigned
 * in the inspector. Both manifests are bound as shared singletons, so every consumer gets the same
 * instances, including the remote loader. The container builds the generator itself and passes it
 * the entity manifest and the settings text as extra constructor arguments. The cartography
 * manifest and minimap settings are bound only for injection into the generator.
 */
using Fennelia.Cartography;
using Fennelia.MapGenerator;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Adventure.Map
{
    [CreateAssetMenu(fileName = "RandomMapGeneratorInstaller", menuName = "Installers/Random Map Generator")]
    public class RandomMapGeneratorInstaller : ScriptableObjectInstaller<RandomMapGeneratorInstaller>
    {
        [SerializeField] private TextAsset _generatorSettings;
        [SerializeField] private RandomMapGeneratorLayoutManifest _randomMapGeneratorLayoutManifest;
        [SerializeField] private RandomMapGeneratorBlueprintManifest _randomMapGeneratorBlueprintManifest;
        [SerializeField] private MapEntityManifest _adventureMapEntityManifest;
        [SerializeField] private CartographyManifest _cartographyManifest;
        [SerializeField] private LayoutMinimapGeneratorSettings _layoutMinimapGeneratorSettings;

        public override void InstallBindings()
        {
            Container.Bind<IRandomMapGeneratorLayoutManifest>().FromInstance(_randomMapGeneratorLayoutManifest).AsSingle();
            Container.Bind<IRandomMapGeneratorBlueprintManifest>().FromInstance(_randomMapGeneratorBlueprintManifest).AsSingle();
            // The settings asset is read as text while bindings are installed, so the generator
            // receives the string rather than the TextAsset.
            Container.Bind<IRandomMapGenerator>().To<RandomMapGenerator>().AsSingle().WithArguments(_adventureMapEntityManifest, _generatorSettings.text);
            // One cartography manifest instance serves both the visual and the data interface;
            // WhenInjectedInto limits both bindings to the generator.
            Container.Bind<ICartographyVisualManifest>().FromInstance(_cartographyManifest).AsSingle().WhenInjectedInto<IRandomMapGenerator>();
            Container.Bind<ICartographyManifest>().FromInstance(_cartographyManifest).AsSingle().WhenInjectedInto<IRandomMapGenerator>();
            Container.Bind<LayoutMinimapGeneratorSettings>().FromInstance(_layoutMinimapGeneratorSettings).AsSingle()
                .WhenInjectedInto<IRandomMapGenerator>();

            // The loader is bound under its interfaces (IInitializable, IDisposable) so Zenject
            // calls Initialize and Dispose; NonLazy creates it at startup although nothing injects
            // it.
            Container.BindInterfacesTo<RandomMapGeneratorRemoteLoader>().AsSingle().NonLazy();
        }
    }
}
