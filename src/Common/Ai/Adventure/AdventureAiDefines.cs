using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
	public static class AdventureAiDefines
	{
		// Score handling max and min in utility AI decisions
		public static class Scores
		{
			/* ************************************** */
			/* Let's keep it fixed! and prohibit the parametrization of these values since they are the cornerstone of data driven AI instances*
			/* Edit only if after analyzing the configuration system carefully you find that it needs changes, other wise perform no changes */
			/* ************************************** */

			/* ************************************** */
			/* Max and Min Score is used to mark the only thresholds between the two cornerstones of the decision making process, that is, important and unimportant
			 * If something is MaxScore then it will be performed, if something scores MinScore then it is skipped, everything in between has the chance to be perform 
			 * */
			/* ************************************** */
			public const float MaxScore = 1f;
			/// <summary>
			/// Scores range from MinScore to MaxScore; values outside this span fall past both
			/// thresholds.
			/// </summary>
			public const float MinScore = 0f;
			/// <summary>
			/// Anything at or above 0.91 counts as important; the gap to 0.9 leaves no score that
			/// is both.
			/// </summary>
			public const float MinImportant = 0.91f; // Tag for MaxScore is the least important thing to be done in the game
			public const float MaxUnimportant = 0.9f; // Tag for MinScore is the most important thing done in the game

			/* ************************************** */
			/* Some handcrafted scoring values that can be used in the different states of the Utility AI system
			 * */
			/* ************************************** */
			public static class PredefinedScores
			{
				/// <summary>
				/// Artifact scores stay at or below MaxUnimportant 0.9, so an artifact alone never
				/// counts as important.
				/// </summary>
				public const float ArtifactValueHigh = 0.9f;
				public const float ArtifactValueMedium = 0.7f;
				public const float ArtifactValueLow = 0.5f;
			}
		}
	}
}
