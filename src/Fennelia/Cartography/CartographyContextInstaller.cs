/*
 * Registers the cartography services in a Zenject container, and can later expose them to another
 * container under an identifier. Install loads the manifest asset for the adventure or battle
 * context and binds it as the data manifest. On the client it also binds the manifest as the
 * visual manifest, along with its settings and the visual adapter; elsewhere it binds the plain
 * adapter. RebindFromContext pulls those instances back out of a built context and binds each one
 * under the identifier, so services from several contexts can sit in one container.
 */
using SongsOfConquest;
using SongsOfConquest.Common.Map;
using Fennelia.Cartography.Converter;
using Fennelia.Grid;
using Fennelia.Cartography.Sky;
using Fennelia.Networking;
using UnityEngine;
using Zenject;

namespace Fennelia.Cartography
{
    public static class CartographyContextInstaller
    {
        public static void Install(DiContainer subContainer, BindingLocation location, ContextIdentifier identifier, int chunkSize = 16)
        {
            var resourcePath = identifier == ContextIdentifier.Adventure ? "CartographyAdventureManifest" : "CartographyBattleManifest";
            var manifest = Resources.Load<CartographyManifest>(resourcePath);
            
            // A missing asset is only logged, and binding continues with a null manifest.
            if (manifest == null)
                Debug.LogError($"Could not find {resourcePath} resource");
            
            subContainer.Bind<ICartographyManifest>().FromInstance(manifest).AsSingle();

            // Visual manifest, settings and visual adapter exist only for client bindings.
            if (location == BindingLocation.Client)
            {
                subContainer.Bind<ICartographyVisualManifest>().FromInstance(manifest).AsSingle();
                subContainer.BindInstance(manifest.Settings).AsSingle();
                subContainer.BindInterfacesAndSelfTo<CartographyVisualAdapter>().AsSingle().NonLazy();
            }
            else
                subContainer.BindInterfacesAndSelfTo<CartographyAdapter>().AsSingle().NonLazy();

            // The translator type from the settings is visible only to CartographyConverter.
            subContainer.Bind<TranslatorType>().FromInstance(manifest.Settings.Type).AsCached().WhenInjectedInto<CartographyConverter>();
            // The converter is bound only by its interfaces, and chunkSize (16 by default) is
            // passed as an extra constructor argument.
            subContainer.BindInterfacesTo<CartographyConverter>().AsSingle().WithArguments(chunkSize);
        }

        public static void RebindFromContext(DiContainer container, IContext context, BindingLocation location, ContextIdentifier identifier)
        {
            // Every binding here carries the identifier as its id, so consumers must inject with
            // that id to get this context's instance.
            container.Bind<ICartographyManifest>().WithId(identifier).FromInstance(context.GetInstance<ICartographyManifest>()).AsCached();

            // Visual manifest and visual provider are only copied for client bindings, matching
            // what Install bound on the client.
            if (location == BindingLocation.Client)
            {
                var visualManifest = context.GetInstance<ICartographyVisualManifest>();
                container.Bind<ICartographyVisualManifest>().WithId(identifier).FromInstance(visualManifest).AsCached();

                var visualProvider = context.GetInstance<ICartographyVisualProvider>();
                container.Bind<ICartographyVisualProvider>().WithId(identifier).FromInstance(visualProvider).AsCached();
            }

            var converter = context.GetInstance<ICartographyConverter>();
            container.Bind<ICartographyConverter>().WithId(identifier).FromInstance(converter).AsCached();
            
            
            var provider = context.GetInstance<ICartographyProvider>();
            container.Bind<ICartographyProvider>().WithId(identifier).FromInstance(provider).AsCached();
        }
    }
}
