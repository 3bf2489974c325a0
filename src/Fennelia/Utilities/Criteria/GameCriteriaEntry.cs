/*
 * Serializable level-editor entry that holds one criteria object per target kind and hands back
 * the one selected by target. The editor shows only the field that matches the chosen target and
 * hides the test field. GetTargetCriteria returns that field as ITargetCriteria.
 */
using System;
using Fennelia.Utilities.Criteria.Global;
using SongsOfConquest;

namespace Fennelia.Utilities.Criteria
{
	[Serializable]
	public class GameCriteriaEntry : IGameCriteriaEntry
	{
		[LevelEditor("LevelEditor/GameCriteria/Target")]
		public Targets target;

		[LevelEditor("DataTypes/Targets/Global")]
		[LevelEditorShowIf("target", Targets.Global)]
		public Criteria.Global.Criteria globalTarget;
		
		[LevelEditor("DataTypes/Targets/Team")]
		[LevelEditorShowIf("target", Targets.Team)]
		public Criteria.Team.Criteria teamTarget;

		[LevelEditor("DataTypes/Targets/Wielder")]
		[LevelEditorShowIf("target", Targets.Wielder)]
		public Criteria.Wielder.Criteria wielderTarget;

		[LevelEditor("DataTypes/Targets/MapEntity")]
		[LevelEditorShowIf("target", Targets.MapEntity)]
		public Criteria.MapEntity.Criteria mapEntityTarget;

		[LevelEditorHide]
		public Criteria.Test.Criteria testTarget;
		
		public ITargetCriteria GetTargetCriteria()
		{
			ITargetCriteria result;
			// Only the field for the current target is returned, even if other fields hold data; a
			// target value outside these five cases throws NotImplementedException.
			switch (target)
			{
				case Targets.Team:
					result = teamTarget;
					break;
				case Targets.Wielder:
					result = wielderTarget;
					break;
				case Targets.MapEntity:
					result = mapEntityTarget;
					break;
				case Targets.Global:
					result = globalTarget;
					break;
				case Targets.Test:
					result = testTarget;
					break;
				default:
					throw new NotImplementedException($"Missing implementation for target: {target}");
			}

			return result;
		}
	}
}
