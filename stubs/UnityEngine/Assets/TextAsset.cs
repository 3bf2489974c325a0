// Stand-in for the game engine's UnityEngine API: a text or binary asset.
using System.Text;

namespace UnityEngine {
    public class TextAsset : Object {
        private readonly byte[] _bytes;

        public TextAsset() : this(string.Empty) {
        }

        public TextAsset(string text) {
            _bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        public TextAsset(byte[] bytes) {
            _bytes = bytes ?? new byte[0];
        }

        public string text => Encoding.UTF8.GetString(_bytes);

        public byte[] bytes => (byte[])_bytes.Clone();

        public override string ToString() => text;
    }
}
