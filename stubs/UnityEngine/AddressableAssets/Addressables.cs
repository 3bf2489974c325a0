// Stand-in for the game engine's addressable-asset API: assets by key from an in-memory registry the host fills.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets {
    public static class Addressables {
        private static readonly Dictionary<string, object> _registry = new Dictionary<string, object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) {
            if (key != null && _registry.TryGetValue(key.ToString(), out object asset) && asset is T typed) {
                return new AsyncOperationHandle<T>(typed, AsyncOperationStatus.Succeeded, null);
            }
            return new AsyncOperationHandle<T>(default, AsyncOperationStatus.Failed, new InvalidOperationException("No asset registered for key '" + key + "'."));
        }
    }
}
