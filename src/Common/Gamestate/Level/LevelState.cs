using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Gamestate.Level
{
    /// <summary>
    /// Holds one level's map, exploration and map entities; entities are kept as interface objects
    /// at runtime and as packed strings on disk.
    /// </summary>
    [Serializable]
    public class LevelState : ILevelState, ISerializationCallbackReceiver
    {
        [SerializeField]
        MapFormat _map = new MapFormat();

        public MapFormat Map
        {
            get => _map;
            set => _map = value;
        }

        [SerializeField] List<MapExploration> _exploration = new List<MapExploration>();

        public List<MapExploration> Exploration => _exploration;

        /// <summary>
        /// Older saves store entities here; it is cleared on every save, so after one save only the
        /// packed list carries data.
        /// </summary>
        [SerializeField, Obsolete("Use _mapEntitiesBase64Packed instead.")] List<MapEntityState> _mapEntitiesSerializable = new List<MapEntityState>();
        [SerializeField] List<string> _mapEntitiesBase64Packed = new List<string>();
        /// <summary>
        /// Not serialized by Unity directly; rebuilt from the two serialized lists in
        /// OnAfterDeserialize.
        /// </summary>
        List<IMapEntityState> _mapEntities = new List<IMapEntityState>();

        public List<IMapEntityState> MapEntityStates => _mapEntities;

        [SerializeField] LevelStartInfo _startInfo = new LevelStartInfo();

        public LevelStartInfo StartInfo
        {
            get => _startInfo;
            set => _startInfo = value;
        }

        public void OnBeforeSerialize()
        {
            // Both lists are cleared first so a save never holds entities twice or mixes the two
            // formats.
            _mapEntitiesSerializable.Clear();
            _mapEntitiesBase64Packed.Clear();

            // Serialize the map entities to json then compress them into
            // base64 strings which are stored in the list.
            foreach (var entry in _mapEntities)
            {
                // Entries that are not MapEntityState turn into null through the cast, so only
                // that concrete type round-trips.
                var json = UnityEngine.JsonUtility.ToJson(entry as MapEntityState);
                var rawBytes = System.Text.Encoding.UTF8.GetBytes(json);
                var packedString = rawBytes.PackAndCompressToBase64();

                _mapEntitiesBase64Packed.Add(packedString);
            }
        }

        public void OnAfterDeserialize()
        {
            // Clearing first keeps repeated deserialization from duplicating entities.
            _mapEntities.Clear();
            // A non-empty legacy list wins over the packed list, so an old save is read in its old
            // format.
            if (_mapEntitiesSerializable is {Count: > 0})
            {
                _mapEntities.AddRange(_mapEntitiesSerializable.Cast<IMapEntityState>());
            }
            else
            {
                // If there are entries which are base64 packed, then decompress them
                // and deserialize the json back into MapEntityState objects.
                foreach (var entry in _mapEntitiesBase64Packed)
                {
                    var rawBytes = entry.UnpackAndDecompressFromBase64();
                    var json = System.Text.Encoding.UTF8.GetString(rawBytes);
                    var entity = UnityEngine.JsonUtility.FromJson<MapEntityState>(json);

                    _mapEntities.Add(entity);
                }
            }
            
            // Find out if the current mode is incorporated into the new AdventureGameMode enum
            if ((int)_startInfo.Mode == 128)
            {
                // The old skirmish identifier gets mapped to the skirmish game mode
                _startInfo.Mode = AdventureGameMode.Skirmish;
            }
        }
    }
}
