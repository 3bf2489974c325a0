/*
 * Tracks which tutorials have been shown, shows one asynchronously with an optional forceShow
 * flag, and can mark, hide, reset or globally disable them.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Menu
{
    public interface ITutorialManager
    {
        bool TutorialsEnabled { get; set; }
        bool HasBeenShown(TutorialType tutorialType);
        Async ShowTutorial(TutorialType tutorialType, bool forceShow = false);
        void MarkAsShown(TutorialType tutorialType);
        void ForceHide();
        void ResetTutorials();
        bool IsTutorialShowing { get; }
    }
}
