/*
 * Serializable level-editor data for a map entity criterion. The editor shows scopeValue only when
 * scope is Specific, and it is then the entity id passed to the map entity provider. The Current
 * scope ignores it and uses the id given to Check instead.
 */
using System;
using SongsOfConquest;

namespace Fennelia.Utilities.Criteria.MapEntity
{
	[Serializable]
	public struct Criteria : ITargetCriteria
	{
		public bool Invert => invert;
		
		[LevelEditor("LevelEditor/GameCriteria/Invert", ContentProfileType.PassiveRule)]
		public bool invert;
		
		[LevelEditor("LevelEditor/GameCriteria/Scope", ContentProfileType.PassiveRule)]
		public Scopes scope;
		
		[LevelEditor("LevelEditor/GameCriteria/ScopeValue", ContentProfileType.PassiveRule)]
		[LevelEditorShowIf(nameof(scope), Scopes.Specific)]
		public int scopeValue;
            
		[LevelEditor("LevelEditor/GameCriteria/Questions", ContentProfileType.PassiveRule)]
		public Questions question;
            
		[LevelEditor("LevelEditor/GameCriteria/Comparison", ContentProfileType.PassiveRule)]
		public Comparisons comparison;
		
		[LevelEditor("LevelEditor/GameCriteria/Value", ContentProfileType.PassiveRule)]
		public string value;
	}
}
