/*
 * Converts between TeamColor values and zero-based color indices, where enum value 0 has no index,
 * and builds a color's localization key.
 */
using Fennelia.GameConfig;

namespace SongsOfConquest.Common
{
	public static class TeamColorExtensions
	{
		public static int GetTeamColorIndex(this TeamColor colorEnum, int defaultValue = 0)
		{
			// Example: enum value 3 gives index 2, while enum value 0 gives defaultValue.
			return (int)colorEnum != 0 ? ((int)colorEnum - 1) : defaultValue;
		}

		public static TeamColor GetTeamColorFromIndex(int colorIndex)
		{
			// Inverse of GetTeamColorIndex: index 2 maps back to enum value 3.
			return (TeamColor)(colorIndex + 1);
		}

		public static string GetLocalizationKey(this TeamColor colorEnum)
		{
			return $"TeamColors/{colorEnum.ToString()}";
		}
	}
}
