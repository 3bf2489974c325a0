/*
 * Asset that describes a kind of map entity: display keys, portraits, category, visibility,
 * content profile, bacteria definitions and its component blueprints. The three Create*Entity
 * methods share one pattern. Each builds a Zenject sub-container, binds the state, instantiates
 * the entity and binds it too, then instantiates and sets up one component per usable blueprint,
 * and finally copies the name, category and visibility onto the entity. Lookups by blueprint type
 * go through a cache that is rebuilt on demand.
 */
namespace SongsOfConquest.Common.Entities {
	using System.Collections.Generic;
	using System.Linq;
	using Common.Bacterias;
	using SongsOfConquest.Client.Settings;
	using Fennelia.GameConfig;
	using Fennelia.Utilities;
	using UnityEngine;
	using Utilities;
	using Zenject;

	[CreateAssetMenu(fileName = "MapEntity Blueprint", menuName = "Commanders/MapEntity Blueprint")]
	public class MapEntityBlueprint : ManifestableObject, IMapEntityBlueprint {

		[SerializeField] string _nameKey = "MapEntities/UnknownEntity";
		[SerializeField] string _descriptionKey = string.Empty;
		[SerializeField] bool _showDescriptionInMinimenu;

		[SerializeField] UnityEngine.Sprite _portrait;
		[SerializeField] float _largePortraitScale = 2.0f;
		[SerializeField] List<PortraitSettings> _portraitSettings;

		[SerializeField] bool _isVisibleInGame = true;
		[SerializeField] bool _allowToBeDrawnOnTopOfDecorations;
		[SerializeField] MapEntityCategory _category = MapEntityCategory.Uncategorized;
		[SerializeField] MapEntityEditorCategory _editorCategory;

		[SerializeField] ContentProfileType _contentProfile = (ContentProfileType)50;

		[SerializeField] List<SerializableBacteriaDef> _bacterias = new List<SerializableBacteriaDef>();

		[SerializeField] List<AbstractMapEntityComponentBlueprint> _components = new List<AbstractMapEntityComponentBlueprint>();

		MapEntityComponentBlueprintCache _cache;

		/// <summary>
		/// Rebuilds when the cache is missing, has been disposed, or its count differs from the
		/// component list's count. A null entry in the list makes Create throw.
		/// </summary>
		MapEntityComponentBlueprintCache Cache {
			get {
				if (_cache == null
				    || !_cache.isCreated
				    || _cache.Count != _components.Count) {
					_cache = new MapEntityComponentBlueprintCache();
					_cache.Create(name: name, components: AllComponents);
				}
				return _cache;
			}
		}

		/// <summary>
		/// Removes every occurrence of "Blueprint", so "CastleBlueprint" becomes "Castle".
		/// </summary>
		string strippedName => name.Replace("Blueprint", string.Empty);

		public List<AbstractMapEntityComponentBlueprint> Components => _components;
		public IMapEntityComponentBlueprint[] AllComponents => Components.Cast<IMapEntityComponentBlueprint>().ToArray();

		public Sprite Portrait => GetPortrait(1);

		/// <summary>
		/// Building levels are 1-based. With two settings, level 2 reads index 1 and level 3 falls
		/// back to the default portrait. Levels of 0 or less index below the list and throw.
		/// </summary>
		public Sprite GetPortrait(int buildingLevel) {
			if (buildingLevel > _portraitSettings.Count) {
				return _portrait;
			}

			return _portraitSettings[buildingLevel-1].Portrait;
		}

		/// <summary>
		/// Past the configured levels, the pivot defaults to the centre (0.5, 0.5).
		/// </summary>
		public Vector2 GetPortraitPivot(int buildingLevel) {
			if (buildingLevel > _portraitSettings.Count) {
				return Vector2.one * 0.5f;
			}

			return _portraitSettings[buildingLevel-1].PortraitPivot;
		}

		public bool HasPortrait(int buildingLevel) {
			return buildingLevel <= _portraitSettings.Count;
		}

		public Vector2 PortraitPivot => GetPortraitPivot(1);

		public float LargePortraitScale => _largePortraitScale;

		public string NameKey => _nameKey;
		public string DescriptionKey => _descriptionKey;
		public bool ShowDescriptionInMinimenu => _showDescriptionInMinimenu;

		public MapEntityCategory Category => _category;
		public MapEntityEditorCategory EditorCategory => _editorCategory;
		public bool IsVisibleInGame => _isVisibleInGame;
		public ContentProfileType ContentProfile => _contentProfile;

		/// <summary>
		/// The content profile is checked first. The game config key "mapEntities.visible." plus
		/// the stripped name can then hide the entity, and a missing key counts as visible.
		/// </summary>
		public bool IsAvailable(IGameConfig gameConfig, ContentProfileType forContentProfile) {
			if (!forContentProfile.IsIncludedInProfile(_contentProfile)) {
				return false;
			}

			var cat = "mapEntities.visible." + strippedName;
			if (!string.IsNullOrEmpty(cat)) {
				if (!gameConfig.TryGetValue(cat, defaultValue: true)) {
					return false;
				}
			}

			return true;
		}

		public bool AllowToBeDrawnOnTopOfDecorations => _allowToBeDrawnOnTopOfDecorations;

		public List<SerializableBacteriaDef> BacteriaDefinitions => _bacterias;

		/// <summary>
		/// Null entries are skipped; the rest keep the list's order.
		/// </summary>
		public IMapEntityComponentOverridableData[] CreateData() {
			return Components
				.Where(x => x != null)
				.Select(selector: x => x.CreateOverridableData())
				.ToArray();
		}

		public bool HasComponentBlueprint<T>() where T : class, IMapEntityComponentBlueprint {
			return Cache.Contains<T>();
		}

		public T GetComponentBlueprint<T>() where T : class, IMapEntityComponentBlueprint {
			return Cache.Get<T>();
		}

		public bool TryGetComponentBlueprint<T>(out T blueprint) where T : class, IMapEntityComponentBlueprint {
			blueprint = default;
			var result = false;
			if (this.HasComponentBlueprint<T>()) {
				blueprint = Cache.Get<T>();
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Returns null both when T1 is absent and when its data is not a T2.
		/// </summary>
		public T2 TryCreateOverridableData<T1, T2>(
			) where T1 : class, IMapEntityComponentBlueprint where T2 : class, IMapEntityComponentOverridableData {
			if (!this.HasComponentBlueprint<T1>()) {
				return default;
			}

			return this.GetComponentBlueprint<T1>().CreateOverridableData() as T2;
		}

		/// <summary>
		/// With no parent container, a standalone container is used. The state is bound before the
		/// entity is instantiated so the entity can receive it, and the entity is bound before the
		/// components are instantiated so they can inject it. The Unity Object comparison also
		/// treats destroyed assets as null. Blueprints without a server type are skipped.
		/// </summary>
		public IMapEntity CreateServerEntity(IMapEntityState state, DiContainer container = null) {
			var subContainer = container == null ? new DiContainer() : container.CreateSubContainer();
			subContainer.Bind<IMapEntityState>().FromInstance(state).AsSingle();
			var entity = subContainer.Instantiate<ServerMapEntity>();
			
			subContainer.Bind<IMapEntity>().FromInstance(entity).AsSingle();
			
			var components = _components
				.Where(x => (Object)x != null && x.ServerComponentType != null)
				.Select(x => {
					var component = subContainer.Instantiate(x.ServerComponentType) as IServerMapEntityComponent;
					SetEntityComponentValues(component, x);
					return component;
				})
				.ToArray();
			entity.SetComponents(components);
			SetEntityValues(entity);
			return entity;
		}

		/// <summary>
		/// Unlike the server and AI paths, every non-null blueprint contributes a client component.
		/// </summary>
		public IMapEntity CreateClientEntity(IMapEntityState state, DiContainer container = null) {
			var subContainer = container == null ? new DiContainer() : container.CreateSubContainer();
			subContainer.Bind<IMapEntityState>().FromInstance(state).AsSingle();
			var entity = subContainer.Instantiate<ClientMapEntity>();
			subContainer.Bind<IMapEntity>().FromInstance(entity).AsSingle();
			
			var components = _components
				.Where(x => (Object)x != null)
				.Select(selector: x => {
					var component = subContainer.Instantiate(x.ClientComponentType) as IClientMapEntityComponent;
					SetEntityComponentValues(component, x);
					return component;
				})
				.ToArray();
			entity.SetComponents(components);
			SetEntityValues(entity);
			return entity;
		}

		/// <summary>
		/// Only blueprints that override AIComponentType contribute, because the base class returns
		/// null.
		/// </summary>
		public IAIMapEntity CreateAIEntity(IMapEntityState state, DiContainer container = null) {
			var subContainer = container == null ? new DiContainer() : container.CreateSubContainer();
			subContainer.Bind<IMapEntityState>().FromInstance(state).AsSingle();
			var entity = subContainer.Instantiate<AIMapEntity>();
			
			subContainer.Bind<IMapEntity>().FromInstance(entity).AsSingle();
			
			var components = _components
				.Where(x => (Object)x != null && x.AIComponentType != null)
				.Select(x => {
					var component = subContainer.Instantiate(x.AIComponentType) as IAIMapEntityComponent;
					SetEntityComponentValues(component, x);
					return component;
				})
				.ToArray();
			entity.SetComponents(components);
			
			SetEntityValues(entity);
			return entity;
		}

		/// <summary>
		/// Each component receives freshly created static data and the blueprint's priority.
		/// </summary>
		static void SetEntityComponentValues(IMapEntityComponent component, IMapEntityComponentBlueprint blueprint) {
			component.Setup(blueprint.CreateStaticData(), priority: blueprint.Priority);
		}

		void SetEntityValues(AbstractMapEntity entity) {
			entity.SetNameKey(_nameKey);
			entity.SetCategory(_category);
			entity.SetEditorCategory(_editorCategory);
			entity.SetVisibleInGame(_isVisibleInGame);
		}

		#region Internals
		/// <summary>
		/// Overwrites the serialized name key, description key and content profile directly.
		/// </summary>
		public void InitializeInternal(string nameKey, string descriptionKey, ContentProfileType contentProfile) {
			this._nameKey = nameKey;
			this._descriptionKey = descriptionKey;
			this._contentProfile = contentProfile;
		}
		#endregion

		public static int InteractPrioritySorting(IMapEntityComponentBlueprint a, IMapEntityComponentBlueprint b) {
			return InteractPrioritySorting(a.Priority, a.Name, b.Priority, b.Name);
		}

		/// <summary>
		/// Orders by ascending priority, then by ordinal name. A priority 0 "LevelComponent" sorts
		/// before any priority 1 blueprint, and at equal priority "ActionProviderComponent" comes
		/// before "HealthComponent".
		/// </summary>
		public static int InteractPrioritySorting(int priorityA, string nameA, int priorityB, string nameB) {
			var priorityComparison = priorityA.CompareTo(priorityB);
			if (priorityComparison != 0) {
				return priorityComparison;
			}

			return string.Compare(nameA, nameB, System.StringComparison.Ordinal);
		}
	}
}
