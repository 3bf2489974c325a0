using Fennelia.Utilities;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Utilities;
using Zenject;

namespace SongsOfConquest.Client.Menu.PixelPerfect
{
    public static class DisplayManagerInstaller
    {
        /// <summary>
        /// Static native height and pixels-per-unit are set before DisplayManager is bound, so they
        /// are in place when it is built.
        /// </summary>
        public static void InstallBindings(DiContainer Container, DisplayInformation.Settings settings)
        {
            DisplayInformation.NativeHeight = settings.NativeHeight;
            DisplayInformation.PixelsPerUnit = settings.PixelsPerUnit;
            Container.Bind<IScreen>().To<UnityScreen>().AsSingle();
            Container.Bind<IResolutionRetriever>().To<ResolutionRetriever>().AsSingle();
            
            // The Async Task Processor is usually globally bound. However, just in case it's not we should make sure we bind it.
            if (!Container.HasBinding<IAsyncTaskProcessor>())
            {
                Container.BindInterfacesAndSelfTo<AsyncTaskProcessor>().AsSingle();
            }
            
            // DisplayManager needs IAsyncTaskProcessor in its constructor, so the fallback binding
            // above must exist before it resolves.
            Container.BindInterfacesTo<DisplayManager>().AsSingle();
        }
    }
}
