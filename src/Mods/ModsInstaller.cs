using Zenject;

namespace SongsOfConquest.Mods
{
    /// <summary>
    /// Binds the profanity cache of community maps and mod text.
    /// </summary>
    public class ModsInstaller : Installer<ModsInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ProfanityCacheManager>().AsSingle();
        }
    }
}
