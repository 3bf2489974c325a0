/*
 * Pops up a spell preview panel over a world point, showing damage, a kill count and an extra line
 * typed out later. Setup clears the old text, fills in damage and kills, and hides the kills
 * container when there are no kills. It then slides the panel in from slightly left while fading
 * it in. It also starts a coroutine that writes the extra text in the Committed colour after a
 * delay. Stop cancels that coroutine and aborts any typing in progress.
 */
using DG.Tweening;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.View
{
    public class BattleSpellPreview : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private UITextMesh _damageText;
        [SerializeField] private GameObject _damageContainer;
        [SerializeField] private GameObject _killsContainer;
        [SerializeField] private UITextMesh _killsText;
        [SerializeField] private UITextMesh _additionalText;
        /// <summary>
        /// Delay in seconds before the additional text starts typing.
        /// </summary>
        [SerializeField] private float _additionalTextDelay = 1;

        [Inject] private ICameraLookup _cameraLookup;

        public CanvasGroup CanvasGroup => _canvasGroup;

        public void Setup(Vector3 targetPosition, string damageText, string killsText, string additionalText)
        {
            Clear();

            _damageText.SetText(damageText);
            _killsText.SetText(killsText);

            // The kills container is hidden for both null and empty kill text.
            _killsContainer.SetActive(!string.IsNullOrEmpty(killsText));

            AnimateAboveTargetPosition(targetPosition);
            StartCoroutine(AddAdditionalText(additionalText.Color(FontManifest.Load().GetColor(FontColor.Committed))));
        }

        public void Stop()
        {
            StopAllCoroutines();
            _additionalText.AbortWriteText();
        }
        
        private System.Collections.IEnumerator AddAdditionalText(string AdditionalText)
        {
            yield return new WaitForSeconds(_additionalTextDelay);
            _additionalText.WriteText(AdditionalText, 100);
        }

        private void AnimateAboveTargetPosition(Vector3 targetPosition)
        {
            _canvasGroup.gameObject.SetActive(true);
            // Killing the running tweens first lets repeated Setup calls restart the slide and
            // fade from scratch.
            _canvasGroup.DOKill();
            transform.DOKill();

            var posInView = _cameraLookup.GetBrainCamera().WorldToScreenPoint(targetPosition);

            // The panel starts 1% of the screen width to the left and eases to the target over 0.2
            // s. On a 1920-wide screen that is 19.2 pixels.
            transform.position = posInView + Vector3.left * (Screen.width * 0.01f);
            transform.DOMove(posInView, 0.2f).SetEase(Ease.OutCubic);
            _canvasGroup.alpha = 0;
            _canvasGroup.DOFade(1, 0.13f);
        }

        /// <summary>
        /// Clear only empties the texts. It leaves container visibility and any running coroutine
        /// alone.
        /// </summary>
        public void Clear()
        {
            _additionalText.Text = string.Empty;
            _damageText.Text = string.Empty;
            _killsText.Text = string.Empty;
        }
    }
}
