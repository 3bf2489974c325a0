/*
 * Holds the description of a saved game that is shown in listings and used when loading: the mode,
 * save version, player count, round, map and campaign, plus a minimap preview. The minimap is kept
 * in the serialized field as base64 text of compressed JPG bytes. It is turned into a texture only
 * on first read and then cached.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common
{
    [Serializable]
    public class SaveGameMetadata
    {
        public const int LatestSaveGameVersion = 16;

        public AdventureGameMode GameMode;
        public int SaveVersion;
        public int Players;
        public int Round;
        public string MapPath;
        public string MapName;
        public string CampaignIdentifier;
#pragma warning disable CS0649
        [SerializeField]
        private string _minimapBase64;
#pragma warning restore CS0649
        private Texture2D _minimap;

        public Texture2D Minimap
        {
            get
            {
                // Decoding runs only when no live texture is cached and there is text to decode.
                // Unity's bool check on _minimap also treats a destroyed texture as missing.
                if (!_minimap && !string.IsNullOrEmpty(_minimapBase64))
                {
                    try
                    {
                        var bytes = Convert.FromBase64String(_minimapBase64).Decompress();
                        // The 2x2 size is a placeholder that LoadImage replaces with the image's
                        // real size. If decompression yields no bytes, the blank texture is still
                        // cached.
                        _minimap = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                        if (bytes != null && bytes.Length > 0)
                        {
                            _minimap.LoadImage(bytes);
                            _minimap.filterMode = FilterMode.Point;
                        }
                    }
                    catch (Exception exception)
                    {
                        Debug.LogError(exception.Message);
                    }
                }

                return _minimap;
            }
            set
            {
                try
                {
                    if (value)
                    {
                        // A texture assigned here is stored as JPG, so the saved preview is lossy.
                        // Any failure while encoding clears both the text and the cached texture.
                        var bytes = value.EncodeToJPG();
                        _minimapBase64 = Convert.ToBase64String(bytes.Compress());
                    }
                    else
                    {
                        _minimapBase64 = null;
                    }

                    _minimap = value;
                }
                catch (Exception)
                {
                    _minimap = null;
                    _minimapBase64 = null;
                }
            }
        }

        public static SaveGameMetadata Create()
        {
            var metadata = new SaveGameMetadata()
            {
                SaveVersion = LatestSaveGameVersion
            };

            return metadata;
        }
    }
}
