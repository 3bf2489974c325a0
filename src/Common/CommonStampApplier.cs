/*
 * Base stamp applier shared by the adventure and battle maps. Apply writes the stamp's value
 * updates through cartography and refreshes the map. It then marks the changed in-map points dirty
 * in every static, dynamic-id and map-entity cache, signals per-point effects and a sound, and
 * finally reports the changed points through OnApplied. Subclasses supply ConvertEffect and may
 * override ApplySpecialEffect.
 */
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
namespace SongsOfConquest.Common
{
	public abstract class CommonStampApplier : IStampApplier
	{
		private readonly ICartographyProvider _provider;

		private readonly ICacheManager _cacheManager;

		private readonly IMapManager _mapManager;

		protected readonly ICartographyConverter _converter;

		protected readonly SpecialAffectSignals _specialEffects;

		private readonly ISoundManager _soundManager;

		private readonly IMapProvider _mapProvider;

		private readonly IAsyncTaskProcessor _asyncTaskProcessor;

		/// <summary>
		/// Invoked at the end of a non-empty Apply with all changed points, including ones outside
		/// the map.
		/// </summary>
		public Action<int2[]> OnApplied { get; set; }

		/// <summary>
		/// Reused buffer of in-map changed points; it is filled and cleared within one Apply, so it
		/// is empty between calls.
		/// </summary>
		private List<Vector2Int> _dirtyPointsCachedList = new List<Vector2Int>();

		public CommonStampApplier(ICartographyProvider provider, ICacheManager cacheManager, IMapManager mapManager, ICartographyConverter converter, SpecialAffectSignals specialEffects, ISoundManager soundManager, IMapProvider mapProvider, IAsyncTaskProcessor asyncTaskProcessor)
		{
			_provider = provider;
			_cacheManager = cacheManager;
			_mapManager = mapManager;
			_converter = converter;
			_specialEffects = specialEffects;
			_soundManager = soundManager;
			_mapProvider = mapProvider;
			_asyncTaskProcessor = asyncTaskProcessor;
		}

		public void Apply(CartographyValueUpdate[] valueUpdates, ApplyStampEffect effect)
		{
			// The special-effect hook is scheduled through the async task processor before the
			// stamp is applied and before the empty check, so it is requested even when no points
			// change.
			_asyncTaskProcessor.WaitForNextFrame(5).Wait(delegate
			{
				ApplySpecialEffect(valueUpdates);
			});
			List<int2> list = CartographyStamps.Apply(_provider, valueUpdates);
			// When no points change, there is no map refresh, cache update, effect, sound or
			// OnApplied call.
			if (list.Count == 0)
			{
				return;
			}
			_mapManager.Apply(true);
			MapFormat map = _mapProvider.GetMap();
			foreach (int2 item in list)
			{
				Vector2Int vector2Int = item.ToVector2Int();
				// Points outside the map are kept out of the cache lists but still get effects and
				// are passed to OnApplied.
				if (MapFormatExtensions.IsPointWithinMap(map, vector2Int))
				{
					_dirtyPointsCachedList.Add(vector2Int);
				}
			}
			foreach (IStaticMapCache allStaticCach in _cacheManager.AllStaticCaches)
			{
				allStaticCach.SetPointsAsDirty(_dirtyPointsCachedList);
			}
			foreach (IDynamicIdCache allDynamicIdCach in _cacheManager.AllDynamicIdCaches)
			{
				allDynamicIdCach.SetAsDirty(_dirtyPointsCachedList);
			}
			foreach (IMapEntityMapCache allMapEntityCach in _cacheManager.AllMapEntityCaches)
			{
				allMapEntityCach.SetPointsAsDirty(_dirtyPointsCachedList);
			}
			_dirtyPointsCachedList.Clear();
			// A zero effect value skips all visual effects and the sound.
			if (effect != 0)
			{
				foreach (int2 item2 in list)
				{
					// ConvertEffect runs once per point, so a subclass that picks randomly can
					// give each point a different effect.
					ushort type = ConvertEffect(effect);
					_specialEffects.Signal(type, _converter.PointToWorld(item2));
				}
				// The sound event name is the enum member's name after "Stamp_". For example,
				// MagicSpawn posts "Stamp_MagicSpawn", placed at the first changed point.
				_soundManager.PostEvent("Stamp_" + effect, _converter.PointToWorld(list[0]));
			}
			OnApplied?.Invoke(list.ToArray());
		}

		protected abstract ushort ConvertEffect(ApplyStampEffect effect);

		protected virtual void ApplySpecialEffect(CartographyValueUpdate[] cartographyValueUpdate)
		{
		}
	}
}
