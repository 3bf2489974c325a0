namespace SongsOfConquest.Common.Entities
{
    using System;
    using SongsOfConquest.Client.Entities;
    using SongsOfConquest.Server.Entities;
    using Zenject;

    /// <summary>
    /// Installs the MapEntityManager into the DI container.
    /// </summary>
    public class MapEntityInstaller : Installer<BindingLocation, MapEntityInstaller>
    {
        private readonly BindingLocation _bindingLocation;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapEntityInstaller"/> class.
        /// </summary>
        /// <param name="bindingLocation">Where this instance is bound.</param>
        public MapEntityInstaller(BindingLocation bindingLocation)
        {
            // Unknown is rejected in the constructor, so InstallBindings only ever sees Client or
            // Server.
            if (bindingLocation == BindingLocation.Unknown)
            {
                throw new InvalidOperationException($"{nameof(bindingLocation)} cannot be unknown");
            }

            _bindingLocation = bindingLocation;
        }

        /// <inheritdoc/>
        public override void InstallBindings()
        {
            if (_bindingLocation == BindingLocation.Client)
            {
                // Only one manager type is bound per container, as a single instance exposed
                // through all of its interfaces and its concrete type.
                this.Container.BindInterfacesAndSelfTo<ClientMapEntityManager>().AsSingle();
            }
            else if (_bindingLocation == BindingLocation.Server)
            {
                this.Container.BindInterfacesAndSelfTo<ServerMapEntityManager>().AsSingle();
            }
        }
    }
}
