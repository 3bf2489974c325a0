/*
 * Zenject installer base that gives subclasses a helper for registering one bacteria
 * implementation per BacteriaTypes value.
 */
using System;
using SongsOfConquest.Server.Bacterias;
using Zenject;

namespace SongsOfConquest.Common.Bacterias
{
    public abstract class BacteriaInstaller : AbstractBacteriaInstaller
    {
        /// <summary>
        /// Binds an IBacteria factory tagged with the given BacteriaTypes id and resolved from a
        /// sub-container; inside it T is bound transiently, optional extra bindings are added, and
        /// a factory producing T is bound, with NonLazy requesting creation at install time.
        /// </summary>
        protected void InstallBacteriaFactory<T>(DiContainer container, BacteriaTypes types, Action<DiContainer> extraBindings = null)
            where T : IBacteria
        {
            var factoryBinder = container.BindFactory<IBacteria,
                BacteriaInstanceFactory>().WithId(types);

            factoryBinder.FromSubContainerResolve().ByMethod(subContainer =>
                {
                    subContainer.Bind<IBacteria>().To<T>().AsTransient();
                    extraBindings.SafeInvoke(subContainer);
                    subContainer.BindFactory<IBacteria, BacteriaInstanceFactory>().To<T>();
                })
                .NonLazy();
        }
    }
}
