/*
 * Submits a WielderLevelUpEvent for each added skill, joining skill.Skill and skill.Level with a
 * single space, so level 2 ends in " 2".
 */
namespace Analytics {
	using SongsOfConquest.Common.Skills;

	public class WielderLevelUpAnalyticsManager : IWielderLevelUpEvents {
		
		private readonly IAnalytics _analytics;

		public WielderLevelUpAnalyticsManager(IAnalytics analytics) {
			_analytics = analytics;
		}
		
		public void RegisterAddSkill(SkillReference skill, string unit) {

			_analytics.SubmitEvent(new WielderLevelUpEvent {
				skill = skill.Skill + " " + skill.Level,
				unit = unit
			});
		}
	}
}
