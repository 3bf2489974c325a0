/*
 * Applies the basic end-turn rules. The turn can end only on the local team's turn and only when
 * the command layer allows the ready change. A colored hint is produced when a living, unhoused
 * commander still has movement. Ending the turn plays a sound and sends the local team's ready
 * flag.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using System.Linq;
using Fennelia.Sound;

namespace SongsOfConquest.Client.Adventure
{
    public class SimpleEndTurnProvider : IEndTurnProvider
    {
        private readonly IClientAdventureFacade _adventureFacade;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ISoundManager _soundManager;

        public SimpleEndTurnProvider(
            IClientAdventureFacade adventureFacade,
            ILocalizationHandler localizationHandler,
            ISoundManager soundManager
            )
        {
            _adventureFacade = adventureFacade;
            _localizationHandler = localizationHandler;
            _soundManager = soundManager;
        }

        public EndTurnType CanEndTurn(out string message, bool isReady)
        {
            message = string.Empty;
            // The checks run in order, and the first one that fails decides the result and leaves
            // the message empty.
            if (!_adventureFacade.Teams.IsCurrentLocal)
            {
                return EndTurnType.NotPossible;
            }
            if (!_adventureFacade.Commands.CanSetReadyToEndTurn(_adventureFacade.Teams.LocalTeamInControlId, isReady))
            {
                return EndTurnType.NotPossible;
            }
            // With no commander that has moves left, ending is allowed without a warning.
            if (!HasWieldersWithMovementLeft(_adventureFacade))
            {
                return EndTurnType.Possible;
            }

            FontColor fontColor = FontColor.Orange;
            // The localized hint is tinted with the orange font color and paired with
            // PossibleWithException.
            message = _localizationHandler.GetText("Adventure/EndTurn/MovesLeftHint").Color(FontManifest.Load().GetColor(fontColor));
            return EndTurnType.PossibleWithException;
        }

        public static bool HasWieldersWithMovementLeft(IClientAdventureFacade facade)
        {
            // This counts absolute moves of at least 0.5, unlike the 60% ratio
            // CommonEndTurnProvider uses for its confirmation, and it also requires the commander
            // to be alive.
            return facade.Commanders.GetForTeam(facade.Teams.LocalTeamInControlId).Any(commander => commander.IsAlive && !commander.IsStoredInBuilding() && commander.MovesLeft >= 0.5f);
        }

        public void TryEndTurn(out string message, bool isReady)
        {
            message = string.Empty;
            _soundManager.PostEvent("Adventure_EndTurn");
            // isReady is passed through unchanged, and CanEndTurn is not checked here.
            _adventureFacade.Commands.SetReadyToEndTurn(_adventureFacade.Teams.LocalTeamInControlId, isReady);
        }
    }
}
