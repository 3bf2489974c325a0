/*
 * Extension helpers for AI mode and game properties. An AI mode maps to a difficulty by its
 * number, and a startedFromEditor flag is stored under a fixed key.
 */
using Fennelia.Networking.Games;

namespace SongsOfConquest.Common.Map
{
	public static class QuickPlaySettingsExtensions
	{
		public static bool AiIsEnabled(this QuickPlaySettings.AiMode mode)
		{
			return mode != QuickPlaySettings.AiMode.Off;
		}

		/// <summary>
		/// A mode whose number has no matching AiDifficulty member becomes Fair.
		/// </summary>
		public static Ai.AiDifficulty GetDifficulty(this QuickPlaySettings.AiMode mode)
		{
			var difficulty = (Ai.AiDifficulty)mode;
			if (!System.Enum.IsDefined(typeof(Ai.AiDifficulty), difficulty))
			{
				difficulty = Ai.AiDifficulty.Fair;
			}

			return difficulty;
		}

		public static bool GetStartedFromEditor(this IGameProperties properties)
		{
			return properties.Get<bool>("startedFromEditor");
		}

		/// <summary>
		/// Only ever writes true; nothing here clears the flag.
		/// </summary>
		public static void SetStartedFromEditor(this IGameProperties properties)
		{
			properties.Set("startedFromEditor", true);
		}
	}
}
