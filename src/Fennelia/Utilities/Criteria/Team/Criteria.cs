/*
 * Serializable level-editor data for a team criterion. Besides scope, question, comparison and the
 * value string, it carries per-question references: a variable identifier, a commander, a skill,
 * an artifact type and a faction. Each is shown in the editor only for the question that reads it,
 * and the checker reads only the reference the current question uses.
 */
using System;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace Fennelia.Utilities.Criteria.Team
{
	[Serializable]
	public struct Criteria : ITargetCriteria
	{
		public bool Invert => invert;
		
		[LevelEditor("LevelEditor/GameCriteria/Invert", ContentProfileType.PassiveRule)]
		public bool invert;
		
		[LevelEditor("LevelEditor/GameCriteria/Scope", ContentProfileType.PassiveRule)]
		public Scopes scope;
		
		/// <summary>
		/// Team id looked up when scope is Specific. Other scopes ignore it and use the id passed
		/// to Check.
		/// </summary>
		[LevelEditor("LevelEditor/GameCriteria/ScopeValue", ContentProfileType.PassiveRule)]
		[LevelEditorShowIf(nameof(scope), Scopes.Specific)]
		public int scopeValue;
            
		[LevelEditor("LevelEditor/GameCriteria/Questions", ContentProfileType.PassiveRule)]
		public Questions question;
            
		[LevelEditor("LevelEditor/GameCriteria/Comparison", ContentProfileType.PassiveRule)]
		public Comparisons comparison;

		/// <summary>
		/// The name of the game criteria variable read for each scoped team.
		/// </summary>
		[LevelEditor("LevelEditor/Identifier", ContentProfileType.PassiveRule)]
		[LevelEditorShowIf(nameof(question), Questions.GameCriteriaVariable)]
		public string identifier;
		
		[LevelEditor("LevelEditor/GameCriteria/Value", ContentProfileType.PassiveRule)]
		public string value;

		[LevelEditor("LevelEditor/GameCriteria/WielderReference",ContentProfileType.PassiveRule)]
		[LevelEditorShowIf(nameof(question), Questions.CurrentWielderCount)]
		public CommanderReference wielderReference;

		[LevelEditor("LevelEditor/GameCriteria/SkillReference",ContentProfileType.PassiveRule)]
		[LevelEditorShowIf(nameof(question), Questions.SkillCount)]
		public SkillReference skillReference;

		[LevelEditor("LevelEditor/GameCriteria/ArtifactReference",ContentProfileType.PassiveRule)]
		[LevelEditorShowIf(nameof(LevelEditorShowIfArtifacts))]
		public ArtifactTypes artifactReference;

		[LevelEditor("LevelEditor/GameCriteria/FactionReference",ContentProfileType.PassiveRule)]
		[LevelEditorShowIf(nameof(question), Questions.Faction)]
		public FactionReference factionReference;

		/// <summary>
		/// Preserve keeps this method from being stripped, because it is referenced only by name
		/// through the show-if attribute on artifactReference. That lets one field appear for both
		/// artifact questions.
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		private bool LevelEditorShowIfArtifacts()
		{
			return question is Questions.EquippedArtifactCount or Questions.ArtifactCount;
		}
	}
}
