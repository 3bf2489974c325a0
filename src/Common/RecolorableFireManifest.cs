/*
 * Exposes fire color sets read from a palette texture and binds itself in Zenject as the single
 * IRecolorableFireManifest. Each texture row becomes one set of three colors. The sets are sampled
 * lazily on the first Get and rebuilt when the row count changes.
 */
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public class RecolorableFireManifest : ScriptableObjectInstaller<RecolorableFireManifest>, IRecolorableFireManifest
    {
        [SerializeField] private Texture2D _texture;

        private RecolorableFireCollection[] _collections;

        private void TryRegenerateCollection()
        {
            // count is the texture height, so the sets are rebuilt only when that height changes.
            // Pixels edited at the same height are not read again.
            if (_collections != null && _collections.Length == count)
            {
                return;
            }

            _collections = new RecolorableFireCollection[count];

            // Example: a texture 64 pixels wide samples bright at x 63, normal at x 32 and dark at
            // x 0.
            var brightX = _texture.width - 1;
            var normalX = _texture.width / 2;
            var darkX = 0;

            for (var i = 0; i < count; ++i)
            {
                var collection = new RecolorableFireCollection
                {
                    bright = _texture.GetPixel(brightX, i),
                    normal = _texture.GetPixel(normalX, i),
                    dark = _texture.GetPixel(darkX, i)
                };

                _collections[i] = collection;
            }
        }

        public RecolorableFireCollection Get(int index)
        {
            TryRegenerateCollection();
            // An index outside 0 to count - 1 throws IndexOutOfRangeException.
            return _collections[index];
        }

        public int count => _texture.height;

        public override void InstallBindings()
        {
            Container.Bind<IRecolorableFireManifest>().FromInstance(this).AsSingle();
        }
    }
}
