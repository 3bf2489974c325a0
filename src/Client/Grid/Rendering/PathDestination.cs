/*
 * Shows and hides the marker at the end of a planned path. ShowAt places it and switches sprite,
 * color, optional hex marker, optional second sprite and turn counter between a reachable and a
 * non-reachable look. For a reachable target it also starts a DOTween pop-in followed by an
 * endless pulse on the animation container. Hide is what kills those tweens and restores the
 * container's scale.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace SongsOfConquest.Client.Grid.Rendering
{
    public class PathDestination : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _targetSprite;

        [SerializeField]
        private SpriteRenderer _doubleSprite;

        [SerializeField]
        private Sprite _reachableSprite;

        [SerializeField]
        private Sprite _nonReachableSprite;

        [SerializeField]
        private TextMeshPro _turnCounter;

        [SerializeField]
        private Color _reachableColor;

        [SerializeField]
        private Color _nonReachableColor;
        
        [SerializeField]
        private GameObject reachableHexMarker;

        [SerializeField]
        private Transform _animationContainer;

        public void ShowAt(Vector3 targetPosition, float amountToShow = 0f)
        {
            transform.position = targetPosition;
            SetAlpha(1f);
            // An amount of zero or less means reachable; any positive amount, e.g. 2, marks the
            // target non-reachable and becomes the counter text.
            var reachable = amountToShow <= 0f;
            _targetSprite.sprite = reachable ? _reachableSprite : _nonReachableSprite;
            _targetSprite.color = reachable ? _reachableColor : _nonReachableColor;
            if (reachableHexMarker != null)
            {
                reachableHexMarker.SetActive(reachable);
            }

            // The second sprite ends up enabled only for reachable targets; a missing reference is
            // skipped.
            if (_doubleSprite != null)
            {
                _doubleSprite.enabled = true;
                if (!reachable)
                {
                    _doubleSprite.enabled = false;
                }
            }

            gameObject.name = reachable ? "ReachableTarget" : "NonReachableTarget";
            gameObject.SetActive(true);

            // The counter is cleared and hidden when reachable and shown only for a positive
            // amount.
            _turnCounter.text = reachable ? "" : amountToShow.ToString().ColorNegative(); 
            _turnCounter.gameObject.SetActive(!reachable);

            if (reachable)
            {
                // Starts at 0.4 scale, grows to 1 in 0.1 seconds, then loops back and forth
                // between 1 and (1.05, 1.1, 1) every 0.75 seconds until Hide kills it.
                _animationContainer.localScale = (Vector3.one * 0.4f);
                _animationContainer.DOScale(1f, 0.1f).OnComplete(() =>
                {
                    _animationContainer.DOScale(new Vector3(1.05f,1.1f,1f), 0.75f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
                });
            }
        }

        /// <summary>
        /// Keeps the RGB of the target sprite's color and replaces only its alpha with x.
        /// </summary>
        private void SetAlpha(float x)
        {
            Color color = _targetSprite.color;
            color = new Color(color.r, color.g, color.b, x);
            _targetSprite.color = color;
        }

        /// <summary>
        /// Resetting the scale means a later non-reachable ShowAt, which starts no tween, appears
        /// at normal size.
        /// </summary>
        public void Hide()
        {
            _animationContainer.localScale = Vector3.one;
            _animationContainer.DOKill();
            gameObject.SetActive(false);
        }
    }
}
