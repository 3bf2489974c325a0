// Stand-in for the DI container's generic installers: TDerived.Install(container, args...) builds the installer in the container and runs it.
using System.Collections.Generic;

namespace Zenject
{
    public abstract class Installer<TDerived> : InstallerBase
        where TDerived : Installer<TDerived>
    {
        /// <summary>Builds the installer in the container and runs it.</summary>
        public static void Install(DiContainer container)
        {
            var installer = (TDerived)container.InstantiateWithArgs(typeof(TDerived), new List<TypeValuePair> {  });
            installer.InstallBindings();
        }
    }

    public abstract class Installer<TParam1, TDerived> : InstallerBase
        where TDerived : Installer<TParam1, TDerived>
    {
        /// <summary>Builds the installer in the container with the given values (matched to its constructor or [Inject] members) and runs it.</summary>
        public static void Install(DiContainer container, TParam1 param1)
        {
            var installer = (TDerived)container.InstantiateWithArgs(typeof(TDerived), new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1) });
            installer.InstallBindings();
        }
    }

    public abstract class Installer<TParam1, TParam2, TParam3, TParam4, TParam5, TDerived> : InstallerBase
        where TDerived : Installer<TParam1, TParam2, TParam3, TParam4, TParam5, TDerived>
    {
        /// <summary>Builds the installer in the container with the given values (matched to its constructor or [Inject] members) and runs it.</summary>
        public static void Install(DiContainer container, TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5)
        {
            var installer = (TDerived)container.InstantiateWithArgs(typeof(TDerived), new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2), new TypeValuePair(typeof(TParam3), param3), new TypeValuePair(typeof(TParam4), param4), new TypeValuePair(typeof(TParam5), param5) });
            installer.InstallBindings();
        }
    }
}
