/*
 * Animated marker for one point along a path. Show activates it at a position, tints every sprite
 * in the colored list and shows the optional label only for non-empty text; while visible, Update
 * spins the animation container about the vertical axis and pulses its scale. Hide deactivates it,
 * clears the label and stops the animation by clearing the visible flag.
 */
using TMPro;
using UnityEngine;

namespace SongsOfConquest.Client.Grid.Rendering
{
    public class PathMarker : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro _text;
        [SerializeField]
        private Transform _animationContainer;
        [SerializeField]
        private float _rotationSpeed;
        [SerializeField]
        private float _scaleSpeed;
        [SerializeField]
        private float _scaleMod;
        [SerializeField]
        private SpriteRenderer[] _coloredSprites;

        /// <summary>
        /// Set by Show and cleared by Hide; Update animates only while it is true.
        /// </summary>
        private bool _isVisible;

        public void Show(Vector3 targetPosition, Color color, string text = "")
        {
            gameObject.SetActive(true);
            transform.position = targetPosition;
            if (_coloredSprites!=null)
            {
                for (int i = 0; i < _coloredSprites.Length; i++)
                {
                    _coloredSprites[i].color = color;
                }
            }
            // Empty text leaves the label as it was; Hide is what clears and hides it.
            if (!string.IsNullOrEmpty(text) && _text != null)
            {
                _text.text = text;
                _text.gameObject.SetActive(true);
            }
            _isVisible = true;
        }

        private void Update()
        {
            if (!_isVisible || _animationContainer == null)
            {
                return;
            }
            
            // Turns by _rotationSpeed degrees per second of smoothed frame time.
            _animationContainer.Rotate(Vector3.up, Time.smoothDeltaTime * _rotationSpeed);
            // Scale swings around 1 by up to _scaleMod; with _scaleMod 0.1 it moves between 0.9
            // and 1.1 on every axis.
            var scaleModAmount = Mathf.Sin(Time.time * _scaleSpeed) * _scaleMod;
            _animationContainer.localScale = Vector3.one + (Vector3.one * scaleModAmount);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            if (_text != null)
            {
                _text.text = string.Empty;
                _text.gameObject.SetActive(false);
            }

            _isVisible = false;
        }
    }
}
