/*
 * Plain data for a game-over trigger: an outcome flag and the text to show.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class GameOverTriggerData
    {
        public bool isVictory = true;
        public string text = string.Empty;
    }
}
