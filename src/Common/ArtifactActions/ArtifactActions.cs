/*
 * Artifact actions are ScriptableObject assets that validate and then run an artifact's effect
 * through the command processor. Callers go through TryExecute, which calls the overridable
 * CanExecute check and reaches the protected Execute only when that check succeeds. Both concrete
 * actions validate the same request they later send, so a passing check matches what gets sent.
 * Results carry a success flag and a byte error key: OutOfMovement is produced here, and every
 * other failing key is copied from the command processor's validation errorCode.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;

namespace SongsOfConquest.Common.ArtifactActions
{
    /// <summary>
    /// Outcome of a check or an execution; on success errorKey is 0, on failure it holds either
    /// OutOfMovement or a validation error code passed through unchanged.
    /// </summary>
    public struct ArtifactActionResult
    {
        public bool success;
        public byte errorKey;
        
        public ArtifactActionResult(bool success, byte errorKey)
        {
            this.success = success;
            this.errorKey = errorKey;
        }
    }

    public abstract class ArtifactAction : ScriptableObject, IArtifactAction
    {
        /// <summary>
        /// Error key set by TownPortalArtifactAction when the commander has no moves left; it
        /// shares the byte range with the error codes copied from request validation.
        /// </summary>
        public const byte OutOfMovement = 128;
        
        /// <summary>
        /// Shared success value returned by the default CanExecute and by every successful
        /// TryExecute; since it is a struct, each caller receives its own copy.
        /// </summary>
        protected static ArtifactActionResult SuccessResult = new ArtifactActionResult()
        {
            success = true,
            errorKey = 0,
        };

        /// <summary>
        /// Asset-configured key, exposed read-only through SoundKey.
        /// </summary>
        [SerializeField] private string _soundKey;
        
        public abstract ArtifactActionType Type { get; }

        protected abstract void Execute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander);

        public abstract string GetTooltip(ILocalizationHandler localizationHandler, ICommandProcessor commandProcessor);

        /// <summary>
        /// The base check always passes, so a subclass that does not override this runs Execute
        /// unconditionally from TryExecute.
        /// </summary>
        public virtual ArtifactActionResult CanExecute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander)
        {
            return SuccessResult;
        }

        /// <summary>
        /// A failing check is returned as is, keeping its error key, and Execute is skipped; once
        /// Execute runs, SuccessResult is returned without any further check, so Execute reports no
        /// failure of its own.
        /// </summary>
        public ArtifactActionResult TryExecute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander)
        {
            var canExecuteResult = CanExecute(commandProcessor, artifact, commander);
            if (!canExecuteResult.success)
            {
                return canExecuteResult;
            }

            Execute(commandProcessor, artifact, commander);
            return SuccessResult;
        }

        public string SoundKey => _soundKey;

        /// <summary>
        /// Prepends the literal "&lt;rmb&gt;" tag to the localized text; both concrete tooltips
        /// pass through here.
        /// </summary>
        protected string PrefixWithActionIcon(string text)
        {
            return "<rmb>" + text;
        }
    }

    [CreateAssetMenu(menuName = "Artifact Actions/Town Portal", fileName = "TownPortalArtifactAction")]
    public class TownPortalArtifactAction : ArtifactAction
    {
        public override ArtifactActionType Type => ArtifactActionType.CloseWindowOnExecute;

        /// <summary>
        /// Movement is checked before the processor is consulted, so a commander with MovesLeft 0
        /// gets (false, OutOfMovement) even if the portal request itself would also be rejected.
        /// </summary>
        public override ArtifactActionResult CanExecute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander)
        {
            if (commander.MovesLeft < 1)
            {
                return new ArtifactActionResult(false, OutOfMovement);
            }

            var validationResult = commandProcessor.ValidateRequest(new CommanderTownPortalCommand.Request(commander.Id));
            if (!validationResult.success)
            {
                return new ArtifactActionResult(false, validationResult.errorCode);
            }
            
            return SuccessResult;
        }

        /// <summary>
        /// The portal request is sent before the request that destroys the artifact, so the scroll
        /// is consumed by the same use that moves the commander.
        /// </summary>
        protected override void Execute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander)
        {
            commandProcessor.SendRequest(new CommanderTownPortalCommand.Request(commander.Id));
            commandProcessor.SendRequest(new DestroyArtifactCommand.Request(artifact.Id));
        }

        public override string GetTooltip(ILocalizationHandler localizationHandler, ICommandProcessor commandProcessor)
        {
            return PrefixWithActionIcon(localizationHandler.GetText("Artifacts/TownPortalScroll/ActionTooltip"));
        }
    }
    
    [CreateAssetMenu(menuName = "Artifact Actions/Wood Cutter", fileName = "WoodCutterArtifactAction")]
    public class WoodCutterArtifactAction : ArtifactAction
    {
        /// <summary>
        /// Radius handed to the woodcutter request; the same value is used in validation and in
        /// execution.
        /// </summary>
        [SerializeField] private int _radius = 5;
        
        public override ArtifactActionType Type => ArtifactActionType.CloseWindowOnExecute;

        /// <summary>
        /// No movement check here, unlike the town portal; every failure reason comes from
        /// validating the woodcutter request.
        /// </summary>
        public override ArtifactActionResult CanExecute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander)
        {
            var validationResult = commandProcessor.ValidateRequest(new CommanderWoodcutterCommand.Request(commander.Id, _radius));
            if (!validationResult.success)
            {
                return new ArtifactActionResult(false, validationResult.errorCode);
            }
            
            return SuccessResult;
        }

        protected override void Execute(ICommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander)
        {
            commandProcessor.SendRequest(new CommanderWoodcutterCommand.Request(commander.Id, _radius));
        }

        public override string GetTooltip(ILocalizationHandler localizationHandler, ICommandProcessor commandProcessor)
        {
            return PrefixWithActionIcon(localizationHandler.GetText("Artifacts/WoodCuttersAxe/ActionTooltip"));
        }
    }
}
