/*
 * Payload for "wielder_level_up"; WielderLevelUpAnalyticsManager fills unit and skill, where skill
 * is the skill and its level joined by a space.
 */
using System;

namespace Analytics {

	[Serializable]
	[AnalyticsComment("When a wielder levels up")]
	public class WielderLevelUpEvent: AnalyticsEvent {

		public override string key => "wielder_level_up";
		
		[AnalyticsComment("The unit that is being leveled up.")]
		public string unit;
		
		[AnalyticsComment("The attribute that has been leveled up")]
		public string skill;
		
		[AnalyticsComment("A list of the choices the player had for this level up")]
		public string skill_choices;
		
		[AnalyticsComment("automatic or manual")]
		public string method;
	}
}
