using Zenject;

namespace SongsOfConquest.Mods
{
    /// <summary>
    /// Binds the profanity cache of community maps and mod text in the project (root) container;
    /// it starts its work queue when the container is initialized and stops it on dispose.
    /// </summary>
    public class ModsInstaller : Installer<ModsInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ProfanityCacheManager>().AsSingle();
        }
    }
}
