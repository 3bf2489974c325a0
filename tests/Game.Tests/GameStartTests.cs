using System.Collections;
using System.Reflection;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using Xunit;

namespace Game.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void TheStartLoadsTheAdventureSceneWhoseAchievementTrackersAreCreated()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            Assert.Equal(SceneType.Adventure, contexts["Project"].Container.Resolve<ISceneLoader>().Current);
            var achievements = contexts["ClientAdventure"].Container.Resolve<AdventureAchievementsManager>();
            var trackers = (IList)typeof(AdventureAchievementsManager).GetField("_trackers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(achievements);
            Assert.NotEmpty(trackers);
            Host.Program.Stop(contexts);
        }
    }
}
