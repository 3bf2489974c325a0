/*
 * Serializable snapshot of an army's wielder: name, plus level, offense, defense, command and
 * spell damage stats taken when the battle started, XP gained at its end, and starting skills.
 * AnalyticsInfo on each field gives sample values or, for skills, the skill enum type.
 */
namespace Analytics
{
    using System;

    [Serializable]
    public struct BattleAnalyticsWielder
    {
	    [AnalyticsInfo("Cecilia", "Gnaw", "Brother Hillar", "Everthink")]
        [AnalyticsComment("The name of the wielder")]
		public string name;

		[AnalyticsInfo(3)]
        [AnalyticsComment("The level of this wielder before the battle started")]
		public int level;

		[AnalyticsInfo(5)]
        [AnalyticsComment("The offense stats of this wielder when the battle started")]
		public int offense;

		[AnalyticsInfo(8)]
        [AnalyticsComment("The defense stats of this wielder when the battle started")]
		public int defense;

        [AnalyticsInfo(3)]
        [AnalyticsComment("The command stats (how many troops it can bring into battle) of this wielder when the battle started")]
        public int command;
        
		[AnalyticsInfo(584)]
        [AnalyticsComment("The amount of XP gained by this wielder at the end of the battle")]
        public int xp_gained;

        [AnalyticsInfo(30)]
        [AnalyticsComment("The spell damage percent stats of this wielder when the battle started (0-100)")]
        public int spell_damage_power_percent;
        
        /// <summary>
        /// Skill names are kept as strings; a default struct leaves this array null.
        /// </summary>
        [AnalyticsInfo(typeof(SongsOfConquest.SkillTypes))]
        [AnalyticsComment("A list of the skills of this wielder at the start of the battle")]
        public string[] skills;
    }
}
