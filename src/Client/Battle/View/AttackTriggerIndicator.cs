/*
 * Shows a floating, localized label naming what triggered an attack, animates it rising and
 * fading, and reports back when done so a Zenject memory pool can reuse it. The nested Pool calls
 * Initialize on each spawn with a position, trigger and localization handler, and calls Despawn
 * when the item is returned. Initialize places the whole group at the world position, sets the
 * label's text for the trigger, then moves the label upward while it fades in and later fades out.
 * OnComplete fires when the fade-out ends.
 */
using UnityEngine;
using Zenject;
using System;
using SongsOfConquest.Common.Battle;
using DG.Tweening;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Battle.View
{
    public class AttackTriggerIndicator : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _group;
        [SerializeField]
        private CanvasGroup _attackTriggerContainer;
        [SerializeField]
        private UITextMesh _attackTriggerText;

        /// <summary>
        /// Invoked with this instance when the fade-out tween completes. Nothing in this class
        /// returns the item to the pool, so whoever assigns this decides what happens next.
        /// </summary>
        public Action<AttackTriggerIndicator> OnComplete;

        public void Initialize(Vector3 position, AttackTrigger attackTrigger, ILocalizationHandler localizationHandler)
        {
            _group.transform.position = position;
            // The offset is reset on every spawn because pooled items keep whatever position their
            // previous animation ended at.
            _attackTriggerContainer.transform.localPosition = Vector3.up * 50;

            switch (attackTrigger)
            {
                case AttackTrigger.Overwatch:
                    _attackTriggerText.Text = localizationHandler.GetText("Battle/Indicators/OverwatchAttack");
                    break;
                case AttackTrigger.Spearwall:
                    _attackTriggerText.Text = localizationHandler.GetText("Battle/Indicators/SpearwallAttack");
                    break;
                case AttackTrigger.Opportunity:
                    _attackTriggerText.Text = localizationHandler.GetText("Battle/Indicators/AttackOfOpportunity");
                    break;
                case AttackTrigger.TroopAttacks:
                    _attackTriggerText.Text = localizationHandler.GetText("Bacterias/DoubleStrike");
                    break;
                // Triggers without a mapped key show the enum name in a placeholder, so a reused
                // item never keeps the previous spawn's text.
                default: _attackTriggerText.Text = $"<MISSING_TEXT {attackTrigger}>";
                    break;
            }

            // This is read after the reset above, so the target is always 50 + 100 = 150 local
            // units up.
            var moveTarget = _attackTriggerContainer.transform.localPosition.y + 100;
            _attackTriggerContainer.alpha = 0f;
            _attackTriggerContainer.transform.DOLocalMoveY(moveTarget, 2.5f)
                .SetEase(Ease.OutQuad)
                .OnStart(() =>
                {
                    // Both fades start together with the move. Fade-in runs from 0 to 0.5 s.
                    // Fade-out runs from 1 s to 2.5 s, so it ends with the 2.5 s rise.
                    DOTween.To(() => 0f, (x) => _attackTriggerContainer.alpha = x, 1, 0.5f);
                    DOTween.To(() => 1f, (x) => _attackTriggerContainer.alpha = x, 0, 1.5f).SetDelay(1)
                        .OnComplete(() => OnComplete?.Invoke(this));
                });
        }

        public void Despawn()
        {
            // Initialize overrides this with the 50-unit offset on the next spawn. Zero alpha
            // keeps an idle pooled item invisible.
            _attackTriggerContainer.transform.localPosition = Vector3.zero;
            _attackTriggerContainer.alpha = 0f;
        }

        public class Pool : MonoMemoryPool<Vector3, AttackTrigger, ILocalizationHandler, AttackTriggerIndicator>
        {
            protected override void Reinitialize(Vector3 position, AttackTrigger damageResult, ILocalizationHandler localizationHandler, AttackTriggerIndicator item)
            {
                item.Initialize(position, damageResult, localizationHandler);
            }

            protected override void OnDespawned(AttackTriggerIndicator item)
            {
                item.Despawn();
            }
        }
    }
}
