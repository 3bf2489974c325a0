using Fennelia.UtilityAI;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    /// <summary>
    /// Reads a team's game phase as the AI uses it: how far the game has come as a score, and the
    /// coarser AI phase.
    /// </summary>
    public static class GamePhaseExtensions
    {
        /// <summary>
        /// The score is the phase's place on the way from None (0) to VeryLate (1); None, Start
        /// and Early count as the early AI phase, Late and VeryLate as the late one.
        /// </summary>
        public static void Deconstruct(this GamePhase phase, out AiUtilityScore score, out AiGamePhase aiPhase)
        {
            score = AiUtilityScore.Clamped((float)phase / (float)GamePhase.VeryLate);
            switch (phase)
            {
                case GamePhase.None:
                case GamePhase.Start:
                case GamePhase.Early:
                    aiPhase = AiGamePhase.Early;
                    break;
                case GamePhase.Mid:
                    aiPhase = AiGamePhase.Mid;
                    break;
                case GamePhase.Late:
                case GamePhase.VeryLate:
                    aiPhase = AiGamePhase.Late;
                    break;
                default:
                    aiPhase = AiGamePhase.None;
                    break;
            }
        }
    }
}
