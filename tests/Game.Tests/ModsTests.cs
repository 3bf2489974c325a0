/*
 * Tests the mod profanity cache on two platforms. The first is the offline platform resolved from
 * the Project container. The second comes from a subcontainer whose platform masks one word. On
 * that path a map is queued, frames run until the cache reports it filtered, and only then is the
 * filter applied to the map's entity fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using SongsOfConquest;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Mods;
using SongsOfConquest.SocialPlatforms;
using Xunit;

namespace Game.Tests
{
    public class ModsTests
    {
        /// <summary>
        /// A desktop platform that masks the one word "darn".
        /// </summary>
        private class MaskingPlatform : IPlatformManager
        {
            public IPlatformUser PrimaryUser => null;

            /// <summary>
            /// An event with empty accessors: subscribers are accepted but never called.
            /// </summary>
            public event Action<LocalUserID, UserEventType> OnUserEvent { add { } remove { } }

            /// <summary>
            /// Reports every feature as supported.
            /// </summary>
            public bool SupportsFeature(PlatformFeature feature) => true;

            public UniTask<MaskProfanityResult> MaskProfanity(string text, MaskProfanityParameters parameters, CancellationToken cancellationToken = default)
            {
                // Replace is case-sensitive and also matches inside longer words, so only
                // lowercase "darn" is masked; for example, "darn this road" becomes "**** this
                // road".
                return UniTask.FromResult(new MaskProfanityResult(text, text.Replace("darn", "****")));
            }

            public UniTask MaskProfanity(IEnumerable<string> texts, MaskProfanityParameters parameters, List<MaskProfanityResult> results, CancellationToken cancellationToken = default)
            {
                foreach (var text in texts)
                {
                    // Appends one result per input text to the caller's list, in input order.
                    results.Add(new MaskProfanityResult(text, text.Replace("darn", "****")));
                }
                return UniTask.CompletedTask;
            }
        }

        [Fact]
        public void TheOfflinePlatformLetsModTextThroughWithoutACache()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var project = contexts["Project"].Container;
            var cache = project.Resolve<IProfanityCacheManager>();
            var modPath = new FileSystemPath("Mods/TestMod");
            var entries = new Dictionary<string, string> { { "title", "Some rude words" }, { "count", "12" } };

            // The offline platform masks nothing, so no filtering is needed: the text stays as it
            // is and every map counts as filtered.
            Assert.False(cache.ShouldFilterProfanitiesOnThisPlatform());
            // Waited synchronously through GetResult, with the default cancellation token.
            cache.ApplyProfanityFilter("en", entries, modPath, "lang.json", "1.0", default).GetAwaiter().GetResult();
            Assert.Equal("Some rude words", entries["title"]);
            // A map that was never queued still counts as filtered on this platform.
            Assert.True(cache.IsMapFiltered(new FileSystemPath("Maps/Test.map"), "1.0", default).GetAwaiter().GetResult());
            Host.Program.Frame(contexts);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AMapEntitysTextWithQuotesAndLineBreaksIsMaskedOnADesktopPlatformThatMasks()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            // Bindings in the subcontainer shadow the project's, so the test platform is used
            // without changing the project container.
            var container = contexts["Project"].Container.CreateSubContainer();
            container.Bind<IPlatformManager>().FromInstance(new MaskingPlatform());
            container.Bind<PlatformInformation>().FromInstance(new PlatformInformation(Platform.Linux, StandaloneVendor.None, string.Empty));
            // Created from the subcontainer so it receives the masking platform, then initialized
            // and, at the end, disposed by hand.
            var cache = container.Instantiate<ProfanityCacheManager>();
            cache.Initialize();
            var serializer = container.Resolve<IObjectSerializer>();
            var map = new MapFormat(8, 8);
            var entity = new MapEntityFormat(1, 1, 7);
            // The text holds a line break and quotes, so the masking has to survive the
            // serializer's escaping.
            entity.SetField(typeof(RewardOnInteractComponentOverridableData).AssemblyQualifiedName, nameof(RewardOnInteractComponentOverridableData.LocalizationKey),
                "The sign reads:\n\"darn this road\"", serializer);
            map.Contents.MapEntities.Add(entity);
            var mapPath = new FileSystemPath("Maps/QuotedSign.map");

            cache.QueueForProfanityFiltering(mapPath, map, "1.0");
            // Filtering is queued, so frames run until the cache reports the map done; the wait
            // fails after 10 seconds.
            Frames.Until(contexts, () => cache.IsMapFiltered(mapPath, "1.0", default).GetAwaiter().GetResult());
            cache.ApplyProfanityFilter(mapPath, map, default).GetAwaiter().GetResult();

            // Reads the first field of the first component back through the same serializer that
            // wrote it.
            Assert.Equal("The sign reads:\n\"**** this road\"", serializer.Deserialize<string>(entity.Components[0].Fields[0].Value));
            cache.Dispose();
            Host.Program.Stop(contexts);
        }
    }
}
