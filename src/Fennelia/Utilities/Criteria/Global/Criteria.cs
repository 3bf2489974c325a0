/*
 * Serializable level-editor data for a game-wide criterion: the question to ask, how to compare
 * its answer, the value to compare against as a string, and an invert flag exposed through
 * ITargetCriteria.
 */
using System;
using SongsOfConquest;

namespace Fennelia.Utilities.Criteria.Global
{
	[Serializable]
	public struct Criteria : ITargetCriteria
	{
		public bool Invert => invert;
		
		[LevelEditor("LevelEditor/GameCriteria/Invert", ContentProfileType.PassiveRule)]
		public bool invert;
           
		[LevelEditor("LevelEditor/GameCriteria/Questions", ContentProfileType.PassiveRule)]
		public Questions question;
            
		[LevelEditor("LevelEditor/GameCriteria/Comparison", ContentProfileType.PassiveRule)]
		public Comparisons comparison;
		
		[LevelEditor("LevelEditor/GameCriteria/Value", ContentProfileType.PassiveRule)]
		public string value;
	}
}
