/*
 * Upgrades a loaded map in place so that maps saved by older builds meet what current code
 * expects. EnsureCompatibility turns the stored application version into a System.Version, runs
 * each version-gated fix in ascending order, then calls WrapUp. A fix that changes something adds
 * a message to _fixes. WrapUp logs those messages, clears them and records the map's path. Dispose
 * then reports every map recorded over the manager's lifetime. One instance can handle many maps
 * in turn, because _fixes is emptied after each one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SongsOfConquest;
using SongsOfConquest.Server.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
    /// <summary>
    /// Handles map compatibility for maps saved with older versions.
    /// </summary>
    public class MapCompatibilityManager : IMapCompatibilityManager, System.IDisposable
    {
        private readonly ILog _log;
        /// <summary>
        /// Messages for the map currently being processed; emptied by WrapUp.
        /// </summary>
        private List<string> _fixes = new();
        /// <summary>
        /// Path names of every map that produced at least one fix message, listed again on Dispose.
        /// </summary>
        private List<string> _fixedMaps = new();

        public MapCompatibilityManager(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Prefixes the version that introduced the fix, so a message reads like "(0.86.0) Fixed
        /// missing bridges array".
        /// </summary>
        private void AddFixMessage(System.Version version, string message)
        {
            _fixes.Add($"({version}) {message}");
        }

        public void EnsureCompatibility(MapFormat map, bool isSaveGame = false)
        {
            // A missing or empty version becomes Version 0.0, which is older than every threshold,
            // so all fixes apply. A string that System.Version cannot parse throws here, before
            // any fix runs.
            System.Version mapVersion = string.IsNullOrEmpty(map.Metadata.ApplicationVersion)
                ? new System.Version()
                : new System.Version(map.Metadata.ApplicationVersion);

            // Each fix checks its own threshold, so calling all of them unconditionally is fine;
            // the order matters only where a later fix reads arrays an earlier one may touch.
            TryFixFor_0_86_0(mapVersion, map);
            TryFixFor_0_87_0(mapVersion, map);
            TryFixFor_0_89_0(mapVersion, map);
            TryFixFor_0_91_0(mapVersion, map);

            WrapUp(map, isSaveGame);
        }

        private void WrapUp(MapFormat map, bool isSaveGame)
        {
            // With no messages nothing is logged and the map is not added to _fixedMaps, even if a
            // silent fix such as the banned-skills one changed it.
            if (_fixes.Count <= 0)
            {
                return;
            }

            StringBuilder logBuilder = new StringBuilder();

            // Only null prints as "unknown"; an empty string is printed as it is.
            var mapVersionString =
                map.Metadata.ApplicationVersion == null ? "unknown" : map.Metadata.ApplicationVersion.ToString();
            string currentVersionString = Application.version;

            var savegameMessage = isSaveGame ? "(savegame)" : string.Empty;
            logBuilder.AppendLine(
                $"Ensuring compatibility for {map.Metadata.Name}{savegameMessage} from version {mapVersionString} to {currentVersionString}. Please re-save this map to get rid of this message");

            foreach (var fixMessage in _fixes)
            {
                logBuilder.AppendLine($" - {fixMessage}");
            }

            _log.Info(logBuilder.ToString());
            // Cleared here so the next map's log does not repeat these messages.
            _fixes.Clear();

            _fixedMaps.Add(map.Metadata.PathName);
        }

        private void TryFixFor_0_86_0(System.Version mapVersion, MapFormat map)
        {
            System.Version minVersion = new System.Version("0.86.0");
            // Only maps strictly older than 0.86.0 are touched.
            if (mapVersion >= minVersion)
            {
                return;
            }

            if (map.Contents.BridgesArray == null)
            {
                AddFixMessage(minVersion, "Fixed missing bridges array");
                // One zero-filled byte per cell, sized from RoadsArray, so RoadsArray must be
                // present for an old map that lacks bridges.
                map.Contents.BridgesArray = new byte[map.Contents.RoadsArray.Length];
            }
        }

        /// <summary>
        /// Removes decorations placed on water
        /// </summary>
        private void TryFixFor_0_87_0(System.Version mapVersion, MapFormat map)
        {
            System.Version minVersion = new System.Version("0.87.0");
            if (mapVersion >= minVersion)
            {
                return;
            }

            // A map with no water layer has nothing to clear and gets no message.
            if (map.Contents.WaterArray == null)
            {
                return;
            }

            for (int i = 0; i < map.Contents.WaterArray.Length; i++)
            {
                if (map.Contents.WaterArray[i] == 0)
                {
                    continue;
                }

                // Indexes both decoration arrays with the water index, so both must be at least as
                // long as WaterArray.
                map.Contents.DecorationsArray[i] = 0;
                map.Contents.StandaloneDecorationsArray[i] = 0;
            }

            // Added whenever an old map has a water layer, even if no cell held water.
            AddFixMessage(minVersion, "Removed decorations on water");
        }

        private void TryFixFor_0_89_0(System.Version mapVersion, MapFormat map)
        {
            System.Version minVersion = new System.Version("0.89.0");
            // Uses > rather than >=, so maps saved at exactly 0.89.0 still get the custom-types
            // check below.
            if (mapVersion > minVersion)
            {
                return;
            }

            if (map.Contents.CustomTypesArray == null)
            {
                AddFixMessage(minVersion, "Fixed missing custom types array");
                // Sized from TypesArray, giving one zero custom type per cell.
                map.Contents.CustomTypesArray = new byte[map.Contents.TypesArray.Length];
            }

            // The elevation averaging below runs only for maps strictly older than 0.89.0.
            if (mapVersion >= minVersion)
            {
                return;
            }

            if (map.Contents.WaterArray != null)
            {
                for (var index = 0; index < map.Contents.WaterArray.Length; index++)
                {
                    byte waterType = map.Contents.WaterArray[index];
                    if (waterType != 0)
                    {
                        var point = map.IndexToPoint(index);
                        // Runs for each water cell in index order, so cells handled later see
                        // elevations already changed by earlier ones. This step adds no fix
                        // message.
                        map.AverageWaterElevation(point);
                    }
                }
            }
        }


        /// <summary>
        /// Bannedskills was added in 0.91 so in prior versions those would be null
        /// </summary>
        private void TryFixFor_0_91_0(System.Version mapVersion, MapFormat map)
        {
            System.Version minVersion = new System.Version("0.91.0");
            // As in the 0.89.0 fix, maps saved at exactly 0.91.0 are still checked.
            if (mapVersion > minVersion)
            {
                return;
            }

            MapFormat.AdventureMapMetadata mapMetadata = map.Metadata;

            if (mapMetadata.BannedSkills == null)
            {
                // Replaced with an empty array without a fix message, so this alone does not make
                // WrapUp log the map.
                mapMetadata.BannedSkills =
                    new MapFormat.AdventureMapMetadata.BannedSkill[] { };
            }
        }

        /// <summary>
        /// Writes the summary through Debug.Log rather than _log, and writes it even when no map
        /// was fixed.
        /// </summary>
        public void Dispose()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine($"Map Compatibility Manager fixed {_fixedMaps.Count} maps that needs to be re-saved:");
            foreach (var fixedMapPath in _fixedMaps)
            {
                stringBuilder.AppendLine($" - {fixedMapPath}");
            }

            Debug.Log(stringBuilder.ToString());
        }
    }
}
