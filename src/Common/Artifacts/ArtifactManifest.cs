/*
 * Stores the artifact definitions as a Unity asset and looks them up by artifact type. It also
 * supplies power-level colors, tier power ranges and effective power levels. GetAudioVisual and
 * GetData return the same definition object through two interfaces.
 */
using System;
using Fennelia.GameConfig;
using SongsOfConquest;
using SongsOfConquest.Common.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Artifacts
{
    [CreateAssetMenu(fileName = "ArtifactManifest", menuName = "Commanders/Artifacts/ArtifactManifest")]
    public class ArtifactManifest : AbstractManifest<ArtifactDefinition>, IArtifactManifest
    {
        /// <summary>
        /// Maps a power-level range, inclusive at both ends, to a display color.
        /// </summary>
        [Serializable]
        public class PowerLevelColorMapping
        {
            public MinMax Range;
            public Color Color = Color.white;
        }
        
        [SerializeField] private List<PowerLevelColorMapping> _colorMappings = new List<PowerLevelColorMapping>();
        
        /// <summary>
        /// The power ranges for the Low, Medium and High tiers, editable on the asset.
        /// </summary>
        [SerializeField] private MinMax _tierLow = new MinMax(0, 6);
        [SerializeField] private MinMax _tierMedium = new MinMax(7, 12);
        [SerializeField] private MinMax _tierHigh = new MinMax(13, 20);
        /// <summary>
        /// The Random tier covers power 0 to 999 and is not serialized.
        /// </summary>
        [Header("Tiers")]
        private static MinMax _tierRandom = new MinMax(0, 999);

        protected override string StripNameForEnum(string nameToStrip)
        {
            // Removes every occurrence of "Artifact", so a name such as "FireArtifact" becomes
            // "Fire".
            return nameToStrip.Replace("Artifact", string.Empty);
        }
        
        public List<IArtifactDataDefinition> GetAll()
        {
            return _objects.Cast<IArtifactDataDefinition>().ToList();
        }
        
        public IArtifactAVDefinition GetAudioVisual(ArtifactTypes type)
        {
            return GetDefinition(type);
        }

        public IArtifactDataDefinition GetData(ArtifactTypes type)
        {
            return GetDefinition(type);
        }

        /// <summary>
        /// Searches linearly for the type's value as a ushort. A type with no definition logs an
        /// error and returns a random definition, so callers still get an artifact; only an empty
        /// manifest throws.
        /// </summary>
        private ArtifactDefinition GetDefinition(ArtifactTypes type)
        {
            var id = (ushort) type;
            
            for (var i = 0; i < _objects.Count; i++)
            {
                if (_objects[i].Id == id)
                {
                    return _objects[i];
                }
            }
            
            Debug.LogError($"An artifact ({(int) type}) was missing from the manifest. This is probably because it was old and has been removed. A random artifact will be supplied instead.");
            
            if (_objects.GetRandom(out var definition))
            {
                return definition;
            }
            
            throw new Exception("There does not seem to be anything in the artifact manifest?");
        }

        public Color GetColorForPowerLevel(int powerLevel)
        {
            var c = Color.white;

            // The first mapping whose range contains the level wins. With no match, the color
            // stays white and a warning is logged.
            var mapping = _colorMappings.FirstOrDefault(x => powerLevel >= x.Range.min && powerLevel <= x.Range.max);

            if (mapping != null)
            {
                c = mapping.Color;
            }
            else
            {
                Debug.LogWarning($"Artifact Power Level {powerLevel} does not have a color mapped to it! It needs to be added in the Artifact Manifest!");
            }

            return c;
        }

        public MinMax GetTierRange(ArtifactTier tier)
        {
            switch (tier)
            {
                case ArtifactTier.Low: return _tierLow;
                case ArtifactTier.Medium: return _tierMedium;
                case ArtifactTier.High: return _tierHigh;
                case ArtifactTier.Random: return _tierRandom;
                default:
                    throw new NotImplementedException("Missing implementation for " + tier);
            }
        }

        public int GetPowerLevel(ArtifactTypes type, IGameConfig gameConfig)
        {
            // A config value for "artifacts.{type}.powerLevel" replaces the definition's Power
            // only when it is above 0. A value of 0 or a missing key falls back to Power.
            var result = gameConfig.TryGetValue($"artifacts.{type}.powerLevel", 0);
            if (result > 0)
            {
                return result;
            }

            return GetData(type).Power;
        }
    }
}
