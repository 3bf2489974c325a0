/*
 * Level-editor data for one wielder criterion. Scope picks the commander, question picks the
 * measured quantity, comparison and value form the test, and invert negates the result.
 */
using System;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Skills;

namespace Fennelia.Utilities.Criteria.Wielder
{
    [Serializable]
    public struct Criteria : ITargetCriteria
    {
        [LevelEditor("LevelEditor/GameCriteria/Invert", false, ContentProfileType.Consistent)]
        public bool invert;
        [LevelEditor("LevelEditor/GameCriteria/Scope", false, ContentProfileType.Consistent)] 
        public Scopes scope;
        /// <summary>
        /// The reference is shown in the editor, and read by the checker, only when scope is
        /// Specific.
        /// </summary>
        [LevelEditor("LevelEditor/GameCriteria/ScopeValue", false, ContentProfileType.Consistent), LevelEditorShowIf(nameof(scope), Scopes.Specific)]
        public CommanderReference scopeValue;
        /// <summary>
        /// Names the criteria variable read by the GameCriteriaVariable question; the wielder's
        /// reference supplies the rest of the key.
        /// </summary>
        [LevelEditor("LevelEditor/Identifier", false, ContentProfileType.Consistent), LevelEditorShowIf(nameof(question), Questions.GameCriteriaVariable)]
        public string identifier;
        [LevelEditor("LevelEditor/GameCriteria/Questions", false, ContentProfileType.Consistent)] 
        public Questions question;
        [LevelEditor("LevelEditor/GameCriteria/Comparison", false, ContentProfileType.Consistent)] 
        public Comparisons comparison;
        /// <summary>
        /// The value is stored as text and parsed by Compare with the invariant culture, so
        /// decimals use a dot, as in "2.5"; unparsable text counts as 0 for ordering.
        /// </summary>
        [LevelEditor("LevelEditor/GameCriteria/Value", false, ContentProfileType.Consistent)] 
        public string value;
        [LevelEditor("LevelEditor/GameCriteria/SkillReference", false, ContentProfileType.Consistent), LevelEditorShowIf(nameof(question), Questions.SkillCount)]
        public SkillReference skillReference;
        /// <summary>
        /// Used only by EquippedArtifactCount, alongside skillReference, which only SkillCount
        /// uses.
        /// </summary>
        [LevelEditor("LevelEditor/GameCriteria/ArtifactReference", false, ContentProfileType.Consistent), LevelEditorShowIf(nameof(question), Questions.EquippedArtifactCount)]
        public ArtifactTypes artifactReference;
        public bool Invert => invert;
    }
}
