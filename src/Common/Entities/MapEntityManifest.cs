/*
 * Asset that lists every map entity blueprint and looks them up by id, category or editor
 * category. An id lookup is stored in a dictionary the first time that id is found. The category
 * queries and ContainsBlueprint scan the full list on every call. Editor-facing queries filter by
 * availability for the given config and content profile.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Common.Utilities;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    [CreateAssetMenu(fileName = "MapEntityManifest", menuName = "Commanders/MapEntity Manifest")]
    public class MapEntityManifest : AbstractManifest<MapEntityBlueprint>, IMapEntityManifest
    {
        [SerializeField]
        private GameObject _interactableContainerPrefab;
        
        private Dictionary<ushort, IMapEntityBlueprint> _blueprintMemoryCache = new Dictionary<ushort, IMapEntityBlueprint>();
        /// <summary>
        /// Creates a new dictionary when the field is null, then hands it out.
        /// </summary>
        private Dictionary<ushort, IMapEntityBlueprint> MemoryCache
        {
            get
            {
                if (_blueprintMemoryCache == null)
                    _blueprintMemoryCache = new Dictionary<ushort, IMapEntityBlueprint>();
                
                return _blueprintMemoryCache;
            }
        }
        /// <summary>
        /// Only effect and experience entities get the interactable container prefab. Every other
        /// category gets null.
        /// </summary>
        public GameObject GetContainerPrefab(MapEntityCategory category)
        {
            switch (category)
            {
                case MapEntityCategory.Effect:
                case MapEntityCategory.Experience:
                    return _interactableContainerPrefab;
            }
            return null;
        }

        public bool ContainsBlueprint(ushort Id)
        {
            return _objects.Any(x => x.Id == Id);
        }

        /// <summary>
        /// Single throws when no blueprint, or more than one, has the id. Any exception in the
        /// block is rethrown as a NullReferenceException naming the id. A found blueprint is
        /// cached, and later calls for that id return it without scanning.
        /// </summary>
        public IMapEntityBlueprint GetBlueprint(ushort id)
        {
            try
            {
                if (MemoryCache.TryGetValue(id, out var blueprint))
                    return blueprint;
                
                var enumerableBlueprint = _objects.Single(x => x.Id == id);
                
                MemoryCache.Add(id, enumerableBlueprint);
                
                return enumerableBlueprint;
            }
            catch
            {
                throw new System.NullReferenceException($"Can't find blueprint with id: {id}");
            }
        }


        public List<IMapEntityBlueprint> GetAllBlueprints() => _objects.Cast<IMapEntityBlueprint>().ToList();

        public List<IMapEntityBlueprint>
            GetAllBlueprints(MapEntityCategory category) => _objects.Cast<IMapEntityBlueprint>()
            .Where(x => x.Category == category).ToList();

        /// <summary>
        /// Leaves out blueprints that carry a DeprecatedComponent blueprint, even when they are
        /// available.
        /// </summary>
        public List<IMapEntityBlueprint> GetAllBlueprints(MapEntityEditorCategory editorCategory, IGameConfig gameConfig, ContentProfileType currentContentProfile) => 
            _objects.Cast<IMapEntityBlueprint>().Where(x => x.EditorCategory == editorCategory && x.IsAvailable(gameConfig, currentContentProfile) && !x.HasComponentBlueprint<DeprecatedComponent>()).ToList();

        /// <summary>
        /// Walks the enum values from the end so that RemoveAt does not shift values still to be
        /// checked. A category stays only if at least one available blueprint has it.
        /// </summary>
        public MapEntityCategory[] GetAllValidCategories(IGameConfig gameConfig, ContentProfileType currentContentProfile)
        {
            var categories = ((MapEntityCategory[])System.Enum.GetValues(typeof(MapEntityCategory))).ToList();
            for (var i = categories.Count - 1; i >= 0; i--)
            {
                var current = categories[i];
                if (_objects.Count(x => x.Category == current && x.IsAvailable(gameConfig, currentContentProfile)) == 0)
                    categories.RemoveAt(i);
            }

            return categories.ToArray();
        }

        public MapEntityEditorCategory[] GetAllValidEditorCategories(IGameConfig gameConfig, ContentProfileType currentContentProfile)
        {
            var categories = ((MapEntityEditorCategory[])System.Enum.GetValues(typeof(MapEntityEditorCategory))).ToList();

            for (var i = categories.Count - 1; i >= 0; i--)
            {
                if (GetAllBlueprints(categories[i], gameConfig, currentContentProfile).Count == 0)
                    categories.RemoveAt(i);
            }

            return categories.ToArray();
        }

        /// <summary>
        /// Example: ShrineBlueprint becomes Shrine. Every occurrence of the word is removed, not
        /// just a trailing one.
        /// </summary>
        protected override string StripNameForEnum(string name) => name.Replace("Blueprint", string.Empty);

        /// <summary>
        /// Appends without touching the id cache. Ids already cached keep returning the blueprint
        /// found earlier.
        /// </summary>
        public void AddEntitiesInternal(IEnumerable<MapEntityBlueprint> entitiesToAdd)
        {
            _objects.AddRange(entitiesToAdd);
        }
    }
}
