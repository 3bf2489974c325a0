/*
 * Adventure-map stamp applier. It turns the shared ApplyStampEffect into adventure special-effect
 * ids. After a stamp is applied, it also signals an extra effect at each point whose decoration
 * becomes the walls index. The base class drives the work: its Apply calls ConvertEffect once per
 * changed point and schedules ApplySpecialEffect with the full update array.
 */
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using System;
using Unity.Mathematics;
using UnityEngine;
namespace SongsOfConquest.Common
{
	public class AdventureStampApplier : CommonStampApplier
	{
		/// <summary>
		/// Decoration value that marks an update as placing walls; ApplySpecialEffect compares each
		/// Decoration update's value against it.
		/// </summary>
		private const int WALLS_DECORATION_INDEX = 6;

		public AdventureStampApplier(ICartographyProvider provider, ICacheManager cacheManager, IMapManager mapManager, ICartographyConverter converter, SpecialAffectSignals specialEffects, ISoundManager soundManager, IMapProvider mapProvider, IAsyncTaskProcessor asyncTaskProcessor)
			: base(provider, cacheManager, mapManager, converter, specialEffects, soundManager, mapProvider, asyncTaskProcessor)
		{
		}

		protected override ushort ConvertEffect(ApplyStampEffect effect)
		{
			return (ushort)ConvertEffectInternal(effect);
		}

		private static AdventureSpecialEffectType ConvertEffectInternal(ApplyStampEffect effect)
		{
			// Destruction draws a fresh UnityEngine.Random.value on every call, so points of one
			// stamp can get different cloud sizes. A value below 0.5 gives the smaller cloud
			// (about half the draws), 0.5 up to 0.85 gives the small cloud (about 35%), and the
			// rest give the full building effect. Effects with no case here map to None.
			return effect switch
			{
				ApplyStampEffect.Destruction => UnityEngine.Random.value switch
				{
                    var x when x < 0.5f => AdventureSpecialEffectType.DestroyStampBuildingSmallerCloud,
                    var x when x < 0.85f => AdventureSpecialEffectType.DestroyStampBuildingSmallCloud,
                    _ => AdventureSpecialEffectType.DestroyStampBuilding
                },
				ApplyStampEffect.SimpleSpawn => AdventureSpecialEffectType.StampSimpleSpawnEffect,
				ApplyStampEffect.MagicSpawn => AdventureSpecialEffectType.StampSpawnEffect,
				ApplyStampEffect.SmallSmoke => AdventureSpecialEffectType.StampSmallSmokeEffect,
				ApplyStampEffect.DiffuseSmoke => AdventureSpecialEffectType.StampDiffuseSmokeEffect,
				ApplyStampEffect.LothMagic => AdventureSpecialEffectType.StampLothSpawnEffect,
				_ => AdventureSpecialEffectType.None,
			};
		}

		protected override void ApplySpecialEffect(CartographyValueUpdate[] valueUpdates)
		{
			for (int i = 0; i < valueUpdates.Length; i++)
			{
				CartographyValueUpdate cartographyValueUpdate = valueUpdates[i];
				// A point signals only when its update is both of type Decoration and carries
				// WALLS_DECORATION_INDEX. A matching value on another type is ignored, and each
				// matching point gets its own signal at its world position.
				if (cartographyValueUpdate.type == CartographyValueType.Decoration && cartographyValueUpdate.value == WALLS_DECORATION_INDEX)
				{
					_specialEffects.Signal(56, _converter.PointToWorld(cartographyValueUpdate.position));
				}
			}
		}
	}
}
