/*
 * Records in an in-memory set which tutorial types were shown and answers every show request with
 * an already completed Async. ShowTutorial checks TutorialsEnabled and the set, then records the
 * type, and IsTutorialShowing is never left true. ResetTutorials empties the set so every type can
 * be shown again.
 */
using System.Collections.Generic;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Keeps which tutorials the player has seen; nothing draws them, so a shown tutorial completes
    /// at once.
    /// </summary>
    public class TutorialManager : ITutorialManager
    {
        private readonly HashSet<TutorialType> _shown = new HashSet<TutorialType>();

        public bool TutorialsEnabled { get; set; } = true;

        public bool IsTutorialShowing { get; private set; }

        public bool HasBeenShown(TutorialType tutorialType)
        {
            return _shown.Contains(tutorialType);
        }

        public Async ShowTutorial(TutorialType tutorialType, bool forceShow = false)
        {
            // Disabled tutorials and already shown ones return at once without being recorded;
            // forceShow only bypasses the seen check, never the enabled switch.
            if (!TutorialsEnabled || (HasBeenShown(tutorialType) && !forceShow))
            {
                return Async.MakePrecompleted();
            }

            MarkAsShown(tutorialType);
            IsTutorialShowing = false;
            return Async.MakePrecompleted();
        }

        public void MarkAsShown(TutorialType tutorialType)
        {
            _shown.Add(tutorialType);
        }

        public void ForceHide()
        {
            IsTutorialShowing = false;
        }

        public void ResetTutorials()
        {
            _shown.Clear();
        }
    }
}
