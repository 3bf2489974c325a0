/*
 * Extension methods that read typed values from the simple game config, each under a fixed key or
 * a caller-given key prefix with a built-in fallback. They assemble multipliers and costs from
 * several keys, give per-resource caps and exchange rates, and compare the running application
 * version with minimum versions stored in config.
 */
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common
{
	public static class GameConfigExtensions
	{
		/// <summary>
		/// Reads four floats under the prefix, such as "path.low" and "path.high". Each falls back
		/// to its own default when absent. The ".default" key fills the normal field.
		/// </summary>
		public static DefaultMultiplierValues GetMultiplier(this Fennelia.GameConfig.ISimpleGameConfig config, string path)
		{
			float low;
			config.TryGetValue<float>(path + ".low", out low, 0.5f);

			float defaultMultiplier;
			config.TryGetValue<float>(path + ".default", out defaultMultiplier, 15);

			float high;
			config.TryGetValue<float>(path + ".high", out high, 25);
		
			float veryHigh;
			config.TryGetValue<float>(path + ".veryHigh", out veryHigh, 5);
		
			return new DefaultMultiplierValues{ low = low, normal = defaultMultiplier, high = high, veryHigh = veryHigh };
		}

		public static float GetBeaconsClaimPercentage(this Fennelia.GameConfig.ISimpleGameConfig gameConfig)
		{
			return gameConfig.GetValue("gameModes.beacons.claimPercentage", 0.6f);
		}
		
		/// <summary>
		/// Only amounts above zero are appended, so a missing key or a zero leaves that resource
		/// out. A path with no positive amounts yields a Cost with an empty entry list.
		/// </summary>
		public static Cost GetCost(this Fennelia.GameConfig.ISimpleGameConfig config, string path)
		{
			var cost = new Cost
			{
				CostEntries = new System.Collections.Generic.List<Cost.CostEntry>(),
			};

			int gold;
			config.TryGetValue(path + ".gold", out gold, 0);
			if (gold > 0)
			{
				cost.Append(ResourceType.Gold, gold);
			}
			
			int wood;
			config.TryGetValue(path + ".wood", out wood, 0);
			if (wood > 0)
			{
				cost.Append(ResourceType.Wood, wood);
			}
			
			int stone;
			config.TryGetValue(path + ".stone", out stone, 0);
			if (stone > 0)
			{
				cost.Append(ResourceType.Stone, stone);
			}

			int ancientAmber;
			config.TryGetValue(path + ".ancientAmber", out ancientAmber, 0);
			if (ancientAmber > 0)
			{
				cost.Append(ResourceType.AncientAmber, ancientAmber);
			}

			int glimmerWeave;
			// The key spelling ".glimmerWeave" differs from the enum name Glimmerweave; the key
			// must match the config exactly.
			config.TryGetValue(path + ".glimmerWeave", out glimmerWeave, 0);
			if (glimmerWeave > 0)
			{
				cost.Append(ResourceType.Glimmerweave, glimmerWeave);
			}

			int celestialOre;
			config.TryGetValue(path + ".celestialOre", out celestialOre, 0);
			if (celestialOre > 0)
			{
				cost.Append(ResourceType.CelestialOre, celestialOre);
			}
			
			return cost;
		}

		public static int GetMaximumResources(
			this Fennelia.GameConfig.ISimpleGameConfig gameConfig,
			ResourceType resourceType
		)
		{
			// Each resource has its own key. Any enum value not listed throws
			// ArgumentOutOfRangeException.
			return resourceType switch
			{
				ResourceType.Gold => gameConfig.GetValue("resources.maximum.gold", 9999999),
				ResourceType.Wood => gameConfig.GetValue("resources.maximum.wood", 9999),
				ResourceType.Stone => gameConfig.GetValue("resources.maximum.stone", 9999),
				ResourceType.AncientAmber => gameConfig.GetValue("resources.maximum.ancientAmber", 9999),
				ResourceType.Glimmerweave => gameConfig.GetValue("resources.maximum.glimmerWeave", 9999),
				ResourceType.CelestialOre => gameConfig.GetValue("resources.maximum.celestialOre", 9999),
				_ => throw new System.ArgumentOutOfRangeException(nameof(resourceType), resourceType, null),
			};
		}

		public static int GetExchangeRate(
			this Fennelia.GameConfig.ISimpleGameConfig gameConfig, ResourceType resourceType
		)
		{
			int GetNonExoticRate()
			{
				return gameConfig.GetValue("resources.exchangeRates.nonExotic", 100);
			}
			
			int GetExoticRate()
			{
				return gameConfig.GetValue("resources.exchangeRates.exotic", 100);
			}

			// Gold is fixed at 1. Wood and stone share the non-exotic key, the other three share
			// the exotic key, and the value is read again on each call.
			return resourceType switch
			{
				ResourceType.Gold => 1,
				ResourceType.Wood => GetNonExoticRate(),
				ResourceType.Stone => GetNonExoticRate(),
				ResourceType.AncientAmber => GetExoticRate(),
				ResourceType.Glimmerweave => GetExoticRate(),
				ResourceType.CelestialOre => GetExoticRate(),
				_ => throw new System.ArgumentOutOfRangeException(nameof(resourceType), resourceType, null),
			};
		}
		
		public static bool IsCurrentVersionValidForMultiplayerSkirmish(this Fennelia.GameConfig.ISimpleGameConfig config, out string minVersion)
		{
			// The "0.0.0" fallback lets any parsable application version pass when the key is
			// absent.
			minVersion = config.GetValue("minimumMultiplayerSkirmishVersion", "0.0.0");
			return GetIfCurrentVersionIsGreaterThanOrEqualTo(minVersion);
		}
		
		public static bool IsCurrentVersionValidForMultiplayerBattlegrounds(this Fennelia.GameConfig.ISimpleGameConfig config, out string minVersion)
		{
			minVersion = config.GetValue("battlegrounds.minimumVersion", "0.0.0");
			return GetIfCurrentVersionIsGreaterThanOrEqualTo(minVersion);
		}

		/// <summary>
		/// Both strings are parsed as System.Version, which throws on malformed text. Components
		/// compare numerically, so 1.10.0 is greater than 1.9.0, and "1.2" ranks below "1.2.0"
		/// because a missing build part counts as lower.
		/// </summary>
		static bool GetIfCurrentVersionIsGreaterThanOrEqualTo(string minVersion)
		{
			var currentVersion = new System.Version(UnityEngine.Application.version);
			var targetVersion = new System.Version(minVersion);
			return currentVersion.CompareTo(targetVersion) >= 0;
		}
	}
}
