/*
 * Battle-map stamp applier that relies on CommonStampApplier for the whole apply flow and supplies
 * only the effect id.
 */
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using Unity.Mathematics;
using UnityEngine;
namespace SongsOfConquest.Common
{
	public class BattleStampApplier : CommonStampApplier
	{
		public BattleStampApplier(ICartographyProvider provider, ICacheManager cacheManager, IMapManager mapManager, ICartographyConverter converter, SpecialAffectSignals specialEffects, ISoundManager soundManager, IMapProvider mapProvider, IAsyncTaskProcessor asyncTaskProcessor)
			: base(provider, cacheManager, mapManager, converter, specialEffects, soundManager, mapProvider, asyncTaskProcessor)
		{
		}

		protected override ushort ConvertEffect(ApplyStampEffect effect)
		{
			return (ushort)ConvertEffectInternal(effect);
		}

		private static BattleSpecialEffectType ConvertEffectInternal(ApplyStampEffect effect)
		{
			// Every effect maps to the same StampSpawnEffect, whatever its value. The base still
			// skips effects for a zero effect value, and with no ApplySpecialEffect override here,
			// the base's empty hook runs.
			return BattleSpecialEffectType.StampSpawnEffect;
		}
	}
}
