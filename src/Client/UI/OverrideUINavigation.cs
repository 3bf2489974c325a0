/*
 * Lets designers fix where keyboard or gamepad navigation goes from this Selectable in each of
 * four directions, by installing a hook on the sibling Selectable in Awake. For each move, a
 * marked direction yields its target. A target that is null, inactive or non-interactable either
 * stops navigation or hands control back to the default system, depending on the fallback flag.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(Selectable))]
    public class OverrideUINavigation : MonoBehaviour
    {
        [Tooltip("If true Navigation will fallback to the normal system for invalid selectables.\n" +
            "If false Navigation will stop instead of moving to invalid selectables\n" +
            "Invalid = (null, deactivated, non-interactable)\n" +
            "Unmarked directions will always fallback.")]
        [SerializeField]
        private bool _useFallbackSelectionForInvalid = true;

        [Space]
        [SerializeField]
        private Optional<Selectable> _selectOnLeft = default;
        [SerializeField]
        private Optional<Selectable> _selectOnRight = default;
        [SerializeField]
        private Optional<Selectable> _selectOnUp = default;
        [SerializeField]
        private Optional<Selectable> _selectOnDown = default;

        private void Awake()
        {
            // RequireComponent ensures the Selectable exists when Awake looks it up.
            GetComponent<Selectable>().overrideOnNavigate = OverrideNavigation;
        }

        /// <summary>
        /// Returns true when it handled the move itself, with found set to the target, or to null
        /// to stop movement. Returning false leaves the default navigation in charge. Item2 of the
        /// tuple records whether the direction was marked at all.
        /// </summary>
        private bool OverrideNavigation(MoveDirection move, ref Selectable found)
        {
            (Selectable, bool) result = move switch
            {
                MoveDirection.Left => _selectOnLeft.HasValue() ? (_selectOnLeft.GetOrNull(), true) : (null, false),
                MoveDirection.Right => _selectOnRight.HasValue() ? (_selectOnRight.GetOrNull(), true) : (null, false),
                MoveDirection.Up => _selectOnUp.HasValue() ? (_selectOnUp.GetOrNull(), true) : (null, false),
                MoveDirection.Down => _selectOnDown.HasValue() ? (_selectOnDown.GetOrNull(), true) : (null, false),
                _ => (null, false)
            };

            if (result.Item2)
            {
                // Example: a marked Right target that is disabled makes invalidSelection true.
                // With the fallback flag on, the method returns false; with it off, it returns
                // true with found null, so focus stays where it is.
                bool invalidSelection = result.Item1 == null || !result.Item1.IsActive() || !result.Item1.IsInteractable();

                if (invalidSelection)
                {
                    found = null;
                    if (result.Item2 && _useFallbackSelectionForInvalid)
                    {
                        return false;
                    }

                    return true; 
                }
                
                found = result.Item1;
                return true;
            }

            // Unassigned and unknown directions return false so normal navigation takes over.
            return false;
        }
    }
}
