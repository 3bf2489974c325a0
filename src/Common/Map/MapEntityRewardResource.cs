/*
 * Turns a resource reward range into a fixed amount. Randomize picks a value, rounds it, and
 * returns a new reward whose min and max both equal it.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
	[Serializable]
	public class MapEntityRewardResource
	{
		public ResourceType Type;
		public MinMax AmountMinMax;

		public MapEntityRewardResource Randomize(int randomSeed)
		{
			// Reseeds Unity's global random generator, which also affects later UnityEngine.Random
			// calls elsewhere.
			UnityEngine.Random.InitState(randomSeed);
			var result = new MapEntityRewardResource
			{
				Type = Type,
			};

			var amount = Mathf.RoundToInt(AmountMinMax.GetRandomValue());
			if (Type == ResourceType.Gold)
			{
				amount = amount.RoundToNearestMultiplier(100);
			}
			
			result.AmountMinMax = new MinMax(amount, amount);
			return result;
		}
	}
}
