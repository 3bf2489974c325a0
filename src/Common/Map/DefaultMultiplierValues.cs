/*
 * Serializable set of four float multipliers, one per DefaultMultiplier level. GetValue returns
 * the matching field and throws NotImplementedException for any other enum value.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
	[Serializable]
	public struct DefaultMultiplierValues
	{
		public float low;
		public float normal;
		public float high;
		public float veryHigh;

		public float GetValue(DefaultMultiplier type)
		{
			switch (type)
			{
				case DefaultMultiplier.Low:
					return low;
				case DefaultMultiplier.Normal:
					return normal;
				case DefaultMultiplier.High:
					return high;
				case DefaultMultiplier.VeryHigh:
					return veryHigh;
				default:
					throw new NotImplementedException($"Missing implementation for {type}");
			}
		}
	}
}
