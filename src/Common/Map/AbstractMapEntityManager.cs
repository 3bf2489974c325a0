/*
 * Keeps map entities by id, a separate table of AI entities, and one list per category. Subclasses
 * create entities in Add and register them through AddEntity and AddAIEntity. InitializeEntity
 * runs component setup in two passes. Remove, Clear and Dispose dispose every component of an
 * entity before dropping it. GetChildrenOfParent resolves an entity to its parent and gathers that
 * parent's children.
 */
using System.Linq;

namespace SongsOfConquest.Common.Map
{
  using System;
  using System.Collections.Generic;
  using Adventure;
  using Battle;
  using Entities;
  using Entities.Adventure;
  using Entities.Battle;
  using Fennelia.Utilities.Extensions;
  using Zenject;

  public abstract class AbstractMapEntityManager : ICommonMapEntityManager {
    protected IMapEntityManifest Manifest { get; private set; }
    protected DiContainer Container { get; }

    private Dictionary<int, IMapEntity> _entities = new();
    private Dictionary<int, IAIMapEntity> _aiEntities = new();
    private Dictionary<MapEntityCategory, List<IMapEntity>> _entityCategories = new();

    protected AbstractMapEntityManager(IMapEntityManifest manifest, DiContainer container) {
      Manifest = manifest;
      Container = container;

      // Every category gets an empty list up front, so GetAllWithinCategory and AddEntity can
      // index the dictionary without a missing-key check.
      foreach (var category in Enum.GetValues(typeof(MapEntityCategory)))
          _entityCategories.TryAdd((MapEntityCategory)category, new ());
    }
    public IMapEntity Get(int id) {
      // An unknown id leaves the out value at its default, so null is returned.
      _entities.TryGetValue(id, out var mapEntity);
      return mapEntity;
    }

    public IAIMapEntity GetAI(int id) {
      _aiEntities.TryGetValue(id, out var mapEntity);
      return mapEntity;
    }

    public IEnumerable<IMapEntity> GetAll() {
      return _entities.Values;
    }

    public IEnumerable<IMapEntity> GetAllWithinCategory(MapEntityCategory category) {
      // Returns the live list, which changes as entities are added or removed.
      return _entityCategories[category];
    }

    public abstract void Add(IMapEntityState state);

    protected void AddEntity(IMapEntityState state, IMapEntity entity) {
      // Dictionary.Add throws on a duplicate id before the entity reaches its category list.
      _entities.Add(state.Id, entity);
      _entityCategories[entity.Category].Add(entity);
    }

    protected void AddAIEntity(IMapEntityState state, IAIMapEntity aiEntity) {
      _aiEntities.Add(state.Id, aiEntity);
    }

    public void Remove(int id) {
      if (_entities.ContainsKey(id)) {
        var entity = _entities[id];
        _entityCategories[entity.Category].Remove(entity);
        DisposeEntity(entity);
        _entities.Remove(id);
      }

      if (_aiEntities.ContainsKey(id)) {
        DisposeEntity(_aiEntities[id]);
        _aiEntities.Remove(id);
      }
    }

    public bool Exists(int id) => _entities.ContainsKey(id);

    public void Clear() {
      foreach (var kvp in _entities)
        DisposeEntity(kvp.Value);
      _entities.Clear();

      foreach (var key in _entityCategories.Keys)
        _entityCategories[key].Clear();

      foreach (var kvp in _aiEntities)
        DisposeEntity(kvp.Value);
      _aiEntities.Clear();
    }

    public IMapEntityBlueprint GetBlueprint(ushort blueprintId) => Manifest.GetBlueprint(blueprintId);

    /// <summary>
    /// Every component's Initialize completes before any component's LateInitialize, so late setup
    /// can rely on the other components being initialized.
    /// </summary>
    protected void InitializeEntity(IMapEntity mapEntity) {
      for(int i = 0; i < mapEntity.AllComponents.Length; ++i) 
          mapEntity.AllComponents[i].Initialize();
      
      for(int i = 0; i < mapEntity.AllComponents.Length; ++i) 
          mapEntity.AllComponents[i].LateInitialize();
    }

    private void DisposeEntity(IMapEntity mapEntity) {
        for(int i = 0; i < mapEntity.AllComponents.Length; ++i) 
            mapEntity.AllComponents[i].Dispose();
    }

    public void Dispose() {
      Clear();
    }

    public IEnumerable<IMapEntity> GetChildrenOfParent(int id) {
      var parent = Get(id);
      // If the id belongs to a child, the search moves to its parent, so a parent and each of its
      // children yield the same group. The parent is appended last.
      if (parent.TryGetComponent<IIsChildComponent>(out var child))
        parent = Get(child.ParentEntityId);
      var children = GetAll()
        .Where(x => x.TryGetComponent<IIsChildComponent>(out var child) && child.ParentEntityId == parent.Id)
        .ToList();
      children.Add(parent);
      return children;
    }
  }
}
