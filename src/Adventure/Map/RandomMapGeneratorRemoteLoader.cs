/*
 * Loads random map blueprints and layouts from remote configuration into the generator's manifests
 * and keeps them current. Initialize subscribes to the provider's change event and then does a
 * first load. Each refresh clears the remote entries in both manifests and re-adds them from the
 * current keys, so entries removed remotely disappear as well. Only keys starting with "rmg", in
 * any letter case, are used, and they are routed by whether they contain "blueprint" or "layout".
 * Load failures are logged and skipped.
 */
using System;
using Fennelia.GameConfig;
using Zenject;

namespace SongsOfConquest.Adventure.Map
{
    public class RandomMapGeneratorRemoteLoader : IInitializable, IDisposable
    {
        private readonly ILog _log;
        private readonly IRemoteConfigProvider _remoteConfigProvider;
        private readonly IRandomMapGeneratorBlueprintManifest _blueprintManifest;
        private readonly IRandomMapGeneratorLayoutManifest _layoutManifest;

        public RandomMapGeneratorRemoteLoader(ILog log, IRemoteConfigProvider remoteConfigProvider,
            IRandomMapGeneratorBlueprintManifest blueprintManifest, IRandomMapGeneratorLayoutManifest layoutManifest)
        {
            _log = log;
            _remoteConfigProvider = remoteConfigProvider;
            _blueprintManifest = blueprintManifest;
            _layoutManifest = layoutManifest;
        }

        public void Initialize()
        {
            // Once subscribed, every later config change triggers another full reload.
            _remoteConfigProvider.OnChanged += Refresh;
            Refresh();
        }

        private void Refresh()
        {
            // clear any existing remote blueprints, as the remote configs may be updating etc.
            _blueprintManifest.ClearRemotes();
            _layoutManifest.ClearRemotes();

            foreach (var key in _remoteConfigProvider.GetKeys())
            {
                // The lowercase copy is used only for matching, and the original key goes to the
                // provider and manifest; for example, "RMG_Blueprint_Forest" is routed as a
                // blueprint.
                var rmgKey = key.ToLower();
                if (rmgKey.StartsWith("rmg") == false)
                    continue;

                // A key containing both "blueprint" and "layout" is treated as a blueprint,
                // because this branch is tested first.
                if (rmgKey.Contains("blueprint"))
                {
                    var json = _remoteConfigProvider.GetJson(key, string.Empty);
                    if (_blueprintManifest.AddFromRemote(key, json, out var errMsg) == false)
                        _log.Error($"Unable to load remote rmg blueprint: {errMsg}");
                }
                else if (rmgKey.Contains("layout"))
                {
                    var json = _remoteConfigProvider.GetJson(key, string.Empty);
                    if (_layoutManifest.AddFromRemote(key, json, out var errMsg) == false)
                        _log.Error($"Unable to load remote rmg layout: {errMsg}");
                }
            }
        }

        public void Dispose()
        {
            // Unsubscribing keeps the provider from calling Refresh on this instance after
            // disposal.
            _remoteConfigProvider.OnChanged -= Refresh;
        }
    }
}
