/*
 * Shows a selection marker under a commander in one of two forms. The reachable form appears when
 * the commander has moves left; it is tinted with the active colour and spins around the marker's
 * up axis. The non-reachable form is tinted with the inactive colour. Selecting pops the chosen
 * form in by scaling it from zero to one over 0.1 seconds.
 */
using SongsOfConquest.Common;
using DG.Tweening;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander {
	public class CommanderViewSelectionMarker : MonoBehaviour, ICommanderViewSelectionMarker {
		[SerializeField] GameObject _containerReachable;
		[SerializeField] GameObject _containerNonReachable;

		[SerializeField] Transform _animationContainerReachable;
		[SerializeField] Transform _animationContainerNonReachable;

		[SerializeField] SpriteRenderer[] _reachableSpriteRenderers;
		[SerializeField] SpriteRenderer[] _nonReachableSpriteRenderers;

		void Awake() {
			_containerReachable.SetActive(false);
			_containerNonReachable.SetActive(false);

			for (int i = 0; i < _reachableSpriteRenderers.Length; i++) {
				_reachableSpriteRenderers[i].color = Constants.Adventure.SelectionAndPathActiveColor;
			}

			for (int i = 0; i < _nonReachableSpriteRenderers.Length; i++) {
				_nonReachableSpriteRenderers[i].color = Constants.Adventure.SelectionAndPathInactiveColor;
			}
		}

		public void SetSelected(bool hasMovesLeft = false) {
			_containerReachable.SetActive(hasMovesLeft);
			_containerNonReachable.SetActive(!hasMovesLeft);

			if (hasMovesLeft) {
				_animationContainerReachable.localScale = Vector3.zero;
				_animationContainerReachable.DOScale(1f, 0.1f);
			} else {
				_animationContainerNonReachable.localScale = Vector3.zero;
				_animationContainerNonReachable.DOScale(1f, 0.1f);
			}
		}

		public void ClearSelection() {
			_containerReachable.SetActive(false);
			_containerNonReachable.SetActive(false);
			// Resets the spin so the next selection starts from the unrotated pose.
			_animationContainerReachable.localRotation = Quaternion.Euler(0f, 0f, 0f);
		}

		void Update() {
			if (!_containerReachable.activeSelf) {
				return;
			}

			// Turns 45 degrees per second, scaled by the smoothed frame time.
			_animationContainerReachable.RotateAround(transform.position, transform.up, Time.smoothDeltaTime * 45f);
		}
	}
}
