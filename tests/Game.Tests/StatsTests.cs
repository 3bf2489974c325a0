/*
 * Checks how the player stats store campaign results: which run replaces a record, which stats
 * domain each game mode maps to, which campaigns a progress reset clears, and whether stats saved
 * at one host start are read back at the next. Each test starts the host, works through services
 * in the "Project" container and stops the host again. Because stats survive between starts, the
 * tests use unique campaign names or only look at entries they wrote themselves.
 */
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using Xunit;

namespace Game.Tests
{
    public class StatsTests
    {
        [Fact]
        public void OnlyABetterCampaignRunReplacesTheRecordAndModesMapToDomains()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var stats = contexts["Project"].Container.Resolve<IPlayerStatsWriter>().Stats;
            // A GUID suffix keeps this campaign apart from records left on disk by earlier runs,
            // since stats persist between starts.
            var campaign = "StatsCampaign" + Guid.NewGuid().ToString("N");

            stats.Campaigns.ReportCampaignMapCompleted(campaign, "a", CampaignDifficulty.Medium, 30, true);
            // Faster on a lower difficulty is no better; same difficulty and fewer rounds is.
            stats.Campaigns.ReportCampaignMapCompleted(campaign, "a", CampaignDifficulty.Easy, 10, true);
            // The record goes Medium/30, then Easy/10 is rejected, then Medium/25 is accepted. The
            // whole record is replaced, so the objectives flag becomes false even though the
            // rounds improved.
            stats.Campaigns.ReportCampaignMapCompleted(campaign, "a", CampaignDifficulty.Medium, 25, false);
            Assert.True(stats.CampaignsReadonly.TryGetCampaignMapStats(campaign, "a", out var record));
            Assert.Equal(CampaignDifficulty.Medium, record.Difficulty);
            Assert.Equal(25, record.Rounds);
            Assert.False(record.AllObjectivesCompleted);

            // A hotseat skirmish must resolve to the very same Offline instance, not an equal
            // copy.
            Assert.True(stats.TryGetDomain(SongsOfConquest.Common.Gamestate.AdventureGameMode.SkirmishHotseat, out var hotseat));
            Assert.Same(stats.Offline, hotseat);
            Assert.True(stats.TryGetDomain(SongsOfConquest.Common.Gamestate.AdventureGameMode.Campaign, out var campaignDomain));
            Assert.Same(stats.Campaigns, campaignDomain);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ResettingTheCampaignsAlsoClearsTheirStats()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var project = contexts["Project"].Container;
            var stats = project.Resolve<IPlayerStatsWriter>().Stats;
            // Both campaigns get a record before the reset so the test can show which one
            // survives.
            stats.Campaigns.ReportCampaignMapCompleted("Alliance", "a", CampaignDifficulty.Easy, 12, true);
            stats.Campaigns.ReportCampaignMapCompleted("SomeModCampaign", "a", CampaignDifficulty.Easy, 12, true);

            // Only the four faction campaigns are reset.
            project.Resolve<ICampaignStateHandler>().ResetCampaignProgress();
            Assert.False(stats.CampaignsReadonly.TryGetCampaignMapStats("Alliance", "a", out _));
            // A campaign outside the reset set keeps its record.
            Assert.True(stats.CampaignsReadonly.TryGetCampaignMapStats("SomeModCampaign", "a", out _));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void StatsSavedAtOneStartAreReadAtTheNext()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var writer = contexts["Project"].Container.Resolve<IPlayerStatsWriter>();
            // A unique name again, because this record is read back from disk at the next start.
            var campaign = "SavedCampaign" + Guid.NewGuid().ToString("N");
            writer.Stats.Campaigns.ReportCampaignMapCompleted(campaign, "a", CampaignDifficulty.Hard, 17, true);
            Host.Program.Stop(contexts);
            // The stop saves; a save asked for while it runs returns that one.
            var saved = writer.SaveToDisk();
            // Waits up to five seconds for the save task to finish before restarting.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => saved.IsCompleted, 5000));

            contexts = Host.Program.Start(Host.Program.FindAssets());
            var reader = contexts["Project"].Container.Resolve<IPlayerStatsReader>();
            // The record is declared out here because an out variable declared inside the lambda
            // would not be visible to the later assertion.
            PlayerStatsCampaignMap record = null;
            // Polls for up to five seconds, so the check does not depend on the stats being loaded
            // by the time Start returns.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => reader.ReadonlyStats.CampaignsReadonly.TryGetCampaignMapStats(campaign, "a", out record), 5000));
            Assert.Equal(17, record.Rounds);
            Host.Program.Stop(contexts);
        }
    }
}
