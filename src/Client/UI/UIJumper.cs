/*
 * Makes the object bob back and forth between its local origin and _direction, driven by real time
 * so it keeps moving when time scale is changed.
 */
using SongsOfConquest.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public class UIJumper : MonoBehaviour
    {
        [SerializeField] private float _speed = 8f;
        [SerializeField] private Vector2 _direction = Vector2.right;

        private bool _isUI;
        
        private void Start()
        {
            // RectTransform marks a UI element, whose position gets rounded to whole units.
            _isUI = transform as RectTransform != null;
        }

        private void Update()
        {
            // The sine is mapped from -1..1 to 0..1. With speed 8, one full cycle takes about
            // 0.785 seconds.
            float ratio = (Mathf.Sin(Time.realtimeSinceStartup * _speed) + 1) / 2;
            var targetPos = _direction * ratio;
            if (_isUI)
            {
                // With the default right direction, x rounds to 0 or 1, so UI elements jump
                // between two positions.
                transform.localPosition = new Vector3(Mathf.RoundToInt(targetPos.x), Mathf.RoundToInt(targetPos.y), 0);
            }
            else
            {
                transform.localPosition = DisplayInformation.MakePixelPerfect(targetPos);
            }
        }
    }
}
