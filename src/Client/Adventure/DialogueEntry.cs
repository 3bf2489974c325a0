/*
 * Pooled UI label that types out a line of text over a fixed world point and keeps itself at that
 * point's screen position in each LateUpdate. When done, it fades out and reports through
 * OnComplete.
 */
using System;

using SongsOfConquest.Client.UI;

using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

using Quaternion = UnityEngine.Quaternion;

namespace SongsOfConquest.Client.Adventure
{
    public class DialogueEntry : MonoBehaviour, IDialogueEntry, IPoolable
    {
        [SerializeField]
        private UITextMesh _text;

        private ICamera _camera;

        [SerializeField] 
        [Tooltip("The visible duration after all text is typed")]
        private float _visibleDuration = 2f;

        [SerializeField] 
        private Vector3 _offset = Vector3.zero;
        
        private Vector3 _targetPosition;
        
        public Action<IDialogueEntry> OnComplete { get; set; }

        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        /// <summary>
        /// The target position is copied once here, so the label stays where the node was when
        /// writing began.
        /// </summary>
        public void WriteText(string text, ICamera mainCamera, Transform targetTransform)
        {
            _camera = mainCamera;
            _targetPosition = targetTransform.position;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            StartCoroutine(TypeText(text));
        }

        private System.Collections.IEnumerator TypeText(string text)
        {
            _text.Text = text;

            _text.maxVisibleCharacters = 0;
            float visibleLetters = 0;
            // The visible count grows by Time.deltaTime * 43, about 43 characters per second, and
            // is floored. An 86-character line takes about two seconds, then stays for
            // _visibleDuration, fades over 0.5 seconds and completes.
            while (visibleLetters < text.Length)
            {
                visibleLetters += Time.deltaTime * 43;
                _text.maxVisibleCharacters = Mathf.FloorToInt(visibleLetters);
                yield return new WaitForFixedUpdate();
            }

            yield return new WaitForSeconds(_visibleDuration);
            
            _text.CrossFadeAlpha(0, 0.5f, false);

            yield return new WaitForSeconds(0.5f);
            
            OnComplete.SafeInvoke(this);
        }

        /// <summary>
        /// Only active entries are repositioned; WriteText sets _camera before this is needed.
        /// </summary>
        private void LateUpdate()
        {
            if (Active)
            {
                transform.position = _camera.WorldToScreenPoint(_targetPosition);
            }
        }
    }
}
