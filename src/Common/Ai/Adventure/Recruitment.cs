/*
 * Holds two recruitment score thresholds, both defaulting to 0.3, in a nested object created with
 * each instance.
 */
namespace SongsOfConquest.Common.Ai.Adventure
{        
    public class Recruitment
    {
        public class Thresholds
        {
            public float ScoreForSelectingSpontaneously = 0.3f;
            public float ScoreForCreatingLongTermBudget = 0.3f;
        }
        
        public Thresholds Threshold = new Thresholds();
    }
}
