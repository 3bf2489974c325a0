/*
 * Defines an action that an artifact can carry out. It pairs a check with an attempt; both take
 * the same arguments and return an ArtifactActionResult. It also supplies a localized tooltip and
 * a sound key.
 */
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.ArtifactActions
{
    public interface IArtifactAction
    {
        ArtifactActionType Type { get; }
        /// <summary>
        /// CanExecute and TryExecute take identical parameters, so the same processor, artifact and
        /// commander can be used for the check and then the attempt.
        /// </summary>
        ArtifactActionResult CanExecute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander);
        ArtifactActionResult TryExecute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander);
        string GetTooltip(ILocalizationHandler localizationHandler, ICommandProcessor commandProcessor);

        #region AudioVisual

        string SoundKey { get; }

        #endregion
    }
}
