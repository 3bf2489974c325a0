/*
 * Scene installer that copies one context's cartography services (adventure by default) out of the
 * game client's context into the scene container. It also binds the settings, the sky settings and
 * a sky renderer. Without an injected game, it logs and binds nothing.
 */
using Fennelia.Cartography.Sky;
using Fennelia.Networking;
using SongsOfConquest;
using UnityEngine;
using Zenject;

namespace Fennelia.Cartography
{
    public class CartographyMonoInstaller : MonoInstaller<CartographyMonoInstaller>
    {
        [InjectOptional] private readonly IGame _game;
        [SerializeField] private ContextIdentifier _context = ContextIdentifier.Adventure;

        public override void InstallBindings()
        {
            if (_game == null)
            {
                Debug.Log("Missing game");
                return;
            }
            
            var manifest = _game.client.Context.GetInstance<ICartographyManifest>(_context);
            
            Container.Bind<ICartographyManifest>().FromInstance(manifest).AsSingle();
            Container.Bind<ICartographyVisualManifest>().FromInstance(_game.client.Context.GetInstance<ICartographyVisualManifest>(_context)).AsSingle();
            
            Container.Bind<ICartographyConverter>().FromInstance(_game.client.Context.GetInstance<ICartographyConverter>(_context)).AsSingle();
            // The visual provider can be injected only into CartographyManager.
            Container.Bind<ICartographyVisualProvider>().FromInstance(_game.client.Context.GetInstance<ICartographyVisualProvider>(_context)).AsSingle().WhenInjectedInto<CartographyManager>();
            
            // Both settings objects come from the same manifest instance bound above.
            Container.BindInstance(manifest.Settings).AsSingle();
            Container.BindInstance(manifest.SkySettings).AsSingle();
            
            Container.Bind<ISkyRenderer>().To<SkyRenderer>().AsSingle();
        }
    }
}
