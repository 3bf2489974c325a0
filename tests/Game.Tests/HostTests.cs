using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Xunit;

namespace Game.Tests
{
    public class HostTests
    {
        [Fact]
        public void StartInstallsTheScenesRunsFramesAndDisposes()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            Assert.NotNull(contexts["Server"].Container.Resolve<IServerCommandProcessor>());
            Assert.NotNull(contexts["Client"].Container.Resolve<IClientCommandProcessor>());
            Assert.Same(contexts["Server"].Container.Resolve<IGame>(), contexts["Client"].Container.Resolve<IGame>());
            Host.Program.Frame(contexts);
            Host.Program.Stop(contexts);
        }
    }
}
