using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Entities
{
	/// <summary>
	/// Makes a map entity's view from its blueprint's view prefab, with the entity and the view's
	/// fog reporter injected, at the point's world position.
	/// </summary>
	public class MapEntityViewPrefabFactory : IFactory<int, ushort, Vector2Int, IMapEntityView>
	{
		private readonly DiContainer _container;
		private readonly ICommonMapEntityFacade _mapEntities;
		private readonly IMapEntityManifest _manifest;
		private readonly ICartographyConverter _converter;
		private readonly IFogOfWarMemoryCache _fogOfWarMemoryCache;
		private readonly GameObject _placeholderPrefab = PlaceholderAssets.OrPlaceholderPrefab<MapEntityViewBehavior>(null, "MapEntityView");

		public MapEntityViewPrefabFactory(DiContainer container, ICommonMapEntityFacade mapEntities, IMapEntityManifest manifest, ICartographyConverter converter,
			IFogOfWarMemoryCache fogOfWarMemoryCache)
		{
			_container = container;
			_mapEntities = mapEntities;
			_manifest = manifest;
			_converter = converter;
			_fogOfWarMemoryCache = fogOfWarMemoryCache;
		}

		/// <summary>
		/// The id must belong to a live entity or to a remembered destroyed one; otherwise First
		/// throws InvalidOperationException.
		/// </summary>
		public IMapEntityView Create(int entityId, ushort blueprintId, Vector2Int point)
		{
			// A destroyed entity remembered under the fog is shown as last seen.
			var entity = _mapEntities.Exists(entityId) ? _mapEntities.Get(entityId) : _fogOfWarMemoryCache.DestroyedMapEntities.First(destroyed => destroyed.Id == entityId);
			var prefab = _manifest.GetBlueprint(blueprintId).GetComponentBlueprint<ViewComponent>().GetPrefab(entity.GetComponent<IViewComponent>().Type);
			var fogReporter = new MapEntityFogReporter();
			// Each view gets its own sub-container, so its entity and fog reporter bindings stay
			// away from other views.
			var subContainer = _container.CreateSubContainer();
			subContainer.Bind<IMapEntity>().FromInstance(entity);
			subContainer.BindInstance(fogReporter);
			// A blueprint with no prefab for this view type gets the placeholder view.
			var view = subContainer.InstantiatePrefabForComponent<MapEntityViewBehavior>(prefab != null ? prefab : _placeholderPrefab);
			// The view and whatever the sub-container injects share the same reporter instance.
			view.FogReporter = fogReporter;
			view.transform.position = _converter.PointToWorld(point.ToInt2());
			return view;
		}
	}
}
