/*
 * Holds a map image as encoded PNG or JPG bytes and lets the Unity serializer store it as
 * compressed Base64 text. Before serialization the current bytes are compressed and Base64-encoded
 * into _serializedByteArray, and the legacy _bytes field is cleared. After deserialization the
 * string is decoded and decompressed back into _imageBytes and then cleared. Texture decodes the
 * bytes lazily into a cached Texture2D.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Adventure.Map
{
    [Serializable]
    public class AdventureMapFormatImage : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Legacy raw byte field still read by ImageBytes: whenever it holds any bytes, it takes
        /// precedence over _imageBytes.
        /// </summary>
        [SerializeField, Obsolete("Use ImageBytes instead")]
        private byte[] _bytes;
        [SerializeField] private string _serializedByteArray;
        /// <summary>
        /// Not serialized; filled by the constructor or by OnAfterDeserialize.
        /// </summary>
        private byte[] _imageBytes = null;
        private Texture2D _texture;
        private byte[] ImageBytes
        {
            
            get
            {
                byte[] bytes = _bytes;
                // An empty legacy array counts as absent, so data stored only in the string format
                // falls through to _imageBytes.
                if (bytes == null || bytes.Length <= 0)
                {
                    return _imageBytes;
                }
                else
                {
                    return _bytes;
                }
            }
            set
            {
                _imageBytes = value;
            }
        }
        public AdventureMapFormatImage(Texture2D texture, ImageType type)
        {
            switch (type)
            {
                case ImageType.PNG:
                    ImageBytes = texture.EncodeToPNG();
                    break;
                case ImageType.JPG:
                    ImageBytes = texture.EncodeToJPG();
                    break;
                default:
                    // Any other enum value throws instead of leaving the image empty.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public Texture2D Texture
        {
            get
            {
                if (_texture != null)
                {
                    return _texture;
                }

                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                _texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                
                // With no bytes, the blank 2x2 texture is still cached and returned, and since the
                // cache is never cleared, later byte changes do not reach it.
                if (ImageBytes != null && ImageBytes.Length > 0)
                {
                    _texture.LoadImage(ImageBytes);
                    _texture.filterMode = FilterMode.Point;
                }

                return _texture;
            }
        }
        
        public enum ImageType
        {
            PNG,
            JPG
        }
        public void OnBeforeSerialize()
        {
            var imageBytes = ImageBytes;
            if (imageBytes != null && imageBytes.Length > 0)
            {
                // Compress here must stay paired with Decompress in OnAfterDeserialize, or stored
                // images will not decode.
                _serializedByteArray = Convert.ToBase64String(ImageBytes.Compress());
                _bytes = null;
            }
        }

        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(_serializedByteArray))
            {
                ImageBytes = Convert.FromBase64String(_serializedByteArray).Decompress();
                // Clearing the string leaves the decoded bytes as the only in-memory copy until
                // the next OnBeforeSerialize rebuilds it.
                _serializedByteArray = null;
            }
        }
    }
}
