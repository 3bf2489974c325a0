namespace Fennelia.UtilityAI
{
    /// <summary>
    /// The result of one consideration.
    /// </summary>
    public class UtilityCalculation
    {
        public const int DefaultRank = 40;

        /// <summary>
        /// No opinion: the consideration is left out of the option's score and rank. Each read
        /// gives a new instance, so changing one never affects another consideration.
        /// </summary>
        public static UtilityCalculation Indifferent => new UtilityCalculation(AiUtilityScore.Default) { IsIndifferent = true };

        /// <summary>
        /// Rejects the option: the zero multiplier makes its total score zero. A new instance on
        /// each read.
        /// </summary>
        public static UtilityCalculation ThrowAway => new UtilityCalculation(AiUtilityScore.Discard, 0f);

        /// <summary>
        /// A scripted order: always wanted, at the highest rank, and ahead of every unprioritised
        /// option. A new instance on each read.
        /// </summary>
        public static UtilityCalculation PriorityScripted => new UtilityCalculation(AiUtilityScore.Always, 1f, AiUtilityRank.Highest, true);

        public float Score { get; set; }

        public float Multiplier { get; set; }

        public int Rank { get; set; }

        public bool IsIndifferent { get; set; }

        public bool Prioritize { get; set; }

        public UtilityCalculation(AiUtilityScore score, float multiplier = 1f, int rank = DefaultRank, bool prioritize = false)
        {
            Score = score;
            Multiplier = multiplier;
            Rank = rank;
            Prioritize = prioritize;
        }

        public override string ToString()
        {
            return IsIndifferent ? "Indifferent" : $"Score: {Score:0.###} Multiplier: {Multiplier:0.###} Rank: {Rank}";
        }
    }
}
