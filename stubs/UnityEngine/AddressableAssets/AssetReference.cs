// Stand-in for the game engine's addressable-asset API: a serialized reference to an asset by GUID.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets {
    [Serializable]
    public class AssetReference {
        [SerializeField] private string m_AssetGUID = string.Empty;
        private object _asset;

        public AssetReference() {
        }

        public virtual object RuntimeKey => m_AssetGUID;

        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(m_AssetGUID, out _);

        /// <summary>
        /// This completes at once and can be called again, unlike Addressables, which logs an error
        /// when a reference is loaded twice.
        /// </summary>
        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() {
            AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            _asset = handle.Result;
            return handle;
        }

        public virtual void ReleaseAsset() {
            _asset = null;
        }

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object {
    }

    [Serializable]
    public class AssetReferenceTexture2D : AssetReferenceT<Texture2D> {
    }
}
