/*
 * Serializable record describing a map source: its name, provider type, optional mod identifier
 * and latest version, path, seed, level type, content profile, and random-generator layout,
 * sublayout and win conditions.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    [Serializable]
    public struct MapProviderData
    {
        public string name;
        public MapProviderType type;
        public string modIdentifier;
        public string latestVersion;
        public string path;
        public uint seed;
        public LevelType levelType;
        public ContentProfileType contentProfile;
        public string randomGeneratorLayout;
        public int randomGeneratorSublayout;
        public AdventureWinCondition[] randomGeneratorWinConditions;

        /// <summary>
        /// Copies every field except the sublayout and win conditions, which come from the
        /// arguments. The winConditions array is stored by reference, so later edits to it show in
        /// the clone.
        /// </summary>
        public MapProviderData CloneWithUpdatedRandomSettings(int newRandomGeneratorSubLayout, AdventureWinCondition[] winConditions)
        {
            return new MapProviderData
            {
                name = name,
                type = type,
                path = path,
                seed = seed,
                modIdentifier = modIdentifier,
                latestVersion = latestVersion,
                levelType = levelType,
                contentProfile = contentProfile,
                randomGeneratorLayout = randomGeneratorLayout,
                randomGeneratorSublayout = newRandomGeneratorSubLayout,
                randomGeneratorWinConditions = winConditions,
            };
        }
    }
}
