using Fog;
using SongsOfConquest.Client.Adventure.Installers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CartographyTests
    {
        [Fact]
        public void TheAdventureFogRevealsADiscAndShowEverythingRevealsAll()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            // The fog installer of the adventure view, run on the client's adventure container;
            // its fog manager waits for a loaded map, so only the renderer is taken here.
            var container = contexts["ClientAdventure"].Container.CreateSubContainer();
            var installer = ScriptableObject.CreateInstance<FogInstaller>();
            container.Inject(installer);
            installer.InstallBindings();
            var fog = container.Resolve<IFogRenderer>();

            fog.SetResolution(12, 12);
            fog.SetFog(6, 6, 2, 255);
            Host.Program.Frame(contexts);

            Assert.Equal(255, fog.GetFog(6, 6));
            Assert.Equal(255, fog.GetFog(8, 6));
            Assert.Equal(0, fog.GetFog(8, 8));
            // The padding ring at the map's edge is never reported as revealed.
            fog.SetFog(0, 0, 1, 255);
            Assert.Equal(0, fog.GetFog(0, 0));

            fog.State = FogRendererState.ShowEverything;
            Assert.Equal(255, fog.GetFog(8, 8));
            Host.Program.Stop(contexts);
        }
    }
}
