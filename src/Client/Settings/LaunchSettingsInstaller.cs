using System;
using Zenject;

namespace SongsOfConquest.Client.Settings
{
    /// <summary>
    /// Binds the launch options of this process, read once from its command line, for every scene.
    /// </summary>
    public class LaunchSettingsInstaller : Installer<LaunchSettingsInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<LaunchSettings>().AsSingle().WithArguments(Environment.GetCommandLineArgs());
        }
    }
}
