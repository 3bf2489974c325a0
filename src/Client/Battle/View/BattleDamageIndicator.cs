/*
 * Animates a floating damage number and, when troops died, a kill count with a skull. Initialize
 * resets the kill container, places the group and starts tweens, and the last tween of the
 * sequence raises OnComplete. When kills are shown that is the kill fade-out; otherwise it is the
 * end of the damage number's horizontal move. Hide kills all tweens and restores positions and
 * alphas, and the nested pool calls Initialize on spawn and Hide on despawn.
 */
using System;
using DG.Tweening;
using Fennelia.Sound;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Battle.View
{
    public class BattleDamageIndicator : MonoBehaviour
    {
        /// <summary>
        /// Horizontal and vertical offsets, in local units, that the damage number moves toward.
        /// </summary>
        [SerializeField] private float _xMovement = 20f;
        [SerializeField] private float _yMovement = 20f;
        [SerializeField] private Ease _yEase = Ease.OutBack;
        [SerializeField] private Ease _xEase = Ease.OutBack;
        [SerializeField] private float _damageScaleDuration = 0.15f;
        [SerializeField] private Ease _damageScaleEase = Ease.OutBack;
        [SerializeField] private float _damageScaleTarget = 2f;
        [SerializeField] private float _damageMoveDuration = 0.15f;
        [SerializeField] private Color _criticalDamageColor = Color.red;
        [SerializeField] private Color _standardDamageColor = Color.red;
        [SerializeField] private float _killsTweenDuration = 0.25f;
        [SerializeField] private float _killsDelay = 1.25f;
        [SerializeField] private float _killsVisibleDuration = 2.25f;
        [SerializeField] private float _killsverticalMovement = 20f;
        [SerializeField] private float _skullsverticalMovement = 20f;
        [SerializeField] private Vector3 _skullTargetScale = Vector3.one;
        [SerializeField] private float _killsFadeOutDuration = 0.4f;
        
        [SerializeField] private CanvasGroup _group;
        
        [Header("Damage")]
        [SerializeField] private CanvasGroup _damageContainer;
        [SerializeField] private UITextMesh _damageText;
        
        [Header("Kills")]
        [SerializeField] private CanvasGroup _killsContainer;
        [SerializeField] private UITextMesh _killsText;
        [SerializeField] private RectTransform _skull;

        /// <summary>
        /// Anchored skull position captured in Awake and restored before every kill animation, so
        /// repeated uses start from the same place.
        /// </summary>
        private Vector2 _skullPos;
        /// <summary>
        /// Fetched in Initialize, so it is still null if Hide runs before the first Initialize.
        /// </summary>
        private Image _skullImage;
        [Inject(Optional = true)] private ISoundManager _soundManager;

        /// <summary>
        /// Raised once per Initialize, with this indicator, so the owner can hand it back to the
        /// pool.
        /// </summary>
        public Action<BattleDamageIndicator> OnComplete;

        private string soundKeyNormalKills = "Common_Battle_KillCountNormal";
        private string soundKeyMassiveKills = "Common_Battle_KillCountMassive";
        
        private void Awake()
        {
            _skullPos = _skull.anchoredPosition;
        }

        public void Initialize(Vector3 position, DamageResult damageResult, Vector2 direction, bool isMapEntity)
        {
            _killsContainer.alpha = 0f;
            
            _skullImage = _skull.GetComponent<Image>();
            
            _killsContainer.transform.localPosition = Vector3.zero;
            _killsContainer.gameObject.SetActive(false);
            
            _group.transform.position = position;
            
            bool isCritical = (damageResult.HurtType == DamageHurtType.Massive);
            
            // Kills on a map entity are never shown; then the damage tween owns the completion
            // callback instead.
            if (damageResult.Kills > 0 && !isMapEntity)
            {
                TweenKills(damageResult.Kills, isCritical);
                TweenDamage(damageResult.Damage, isCritical, direction, false);
            }
            else
            {
                TweenDamage(damageResult.Damage, isCritical, direction, true);
            }

            // A sound is posted on every Initialize; the key depends only on the critical flag,
            // not on the kill count.
            _soundManager?.PostEvent(isCritical ? soundKeyMassiveKills : soundKeyNormalKills, gameObject);
        }

        private void TweenDamage(int damage, bool isCritical, Vector2 direction, bool triggerOnComplete)
        {
            // A zero direction, such as for the hovered troop, becomes right so the number still
            // drifts sideways.
            if (direction == Vector2.zero)
            {
                direction = Vector2.right;
            }
            
            CanvasGroup group = _damageContainer;
            
            // A critical hit shortens motion and fade times by 1.5 and raises the vertical move by
            // 1.5, e.g. 0.15 s becomes 0.1 s and 20 units become 30.
            float durationDivider = isCritical ? 1.5f : 1f;
            float tweenDivider = isCritical ? 1.5f : 1f;
            Color color = isCritical ? _criticalDamageColor : _standardDamageColor;
        
            _damageText.color = color;
            _damageText.Text = damage.ToString();
        
            group.alpha = 1f;
            group.transform.localScale = Vector3.one * .5f;

            group.transform
                .DOScale(_damageScaleTarget, _damageScaleDuration)
                .SetEase(_damageScaleEase);
        
            // The X offset scales with the direction's x; with the default 20 and a direction of
            // (0.6, 0.8) the number moves 12 units.
            float adjustedX = direction.x * _xMovement;
        
            group.transform.DOLocalMoveY(_yMovement * tweenDivider, _damageMoveDuration / durationDivider, false)
                .SetEase(_yEase)
                .SetLoops(1);
        
            group.transform.DOLocalMoveX(adjustedX, _damageMoveDuration / durationDivider, false)
                .SetEase(_xEase)
                .OnComplete(() =>
                {
                    if (triggerOnComplete)
                    {
                        OnComplete?.Invoke(this);
                    }
                });

            // SetTarget ties this alpha tween to the group, so the DOKill on the container in Hide
            // stops it. The fade lasts 0.75 s after a 0.7 s delay, or 0.5 s after about 0.467 s on
            // a critical hit.
            DOTween.To(() => 1f,
                    (x) => { group.alpha = x; },
                    0, 0.75f / tweenDivider)
                .SetTarget(group)
                .SetDelay(0.7f / tweenDivider);
        }

        private void TweenKills(int kills, bool isCritical)
        {
            _killsText.Text = kills.ToString();
            _killsContainer.gameObject.SetActive(true);
            
            _skullImage.DOFade(1f, 0.2f)
                .SetDelay(_killsDelay);
            
            // Position and scale are reset before the skull tweens start from them.
            _skull.anchoredPosition = _skullPos;
            _skull.localScale = Vector3.one;
            
            _skull.DOLocalMoveY(_skullsverticalMovement, _killsVisibleDuration + _killsFadeOutDuration, false)
                .SetEase(Ease.Linear)
                .SetDelay(_killsDelay);
            
            _skull.DOScale(_skullTargetScale, _killsVisibleDuration + _killsFadeOutDuration)
                .SetEase(Ease.Linear)
                .SetDelay(_killsDelay);
                
            _killsContainer.DOFade(1, _killsTweenDuration)
                .SetDelay(_killsDelay);

            _killsContainer.transform
                .DOLocalMoveY(_killsverticalMovement, _killsVisibleDuration + _killsFadeOutDuration, false)
                .SetEase(Ease.Linear)
                .SetDelay(_killsDelay);

            // With the defaults the fade-out starts at 1.25 + 2.25 = 3.5 s and ends at 3.9 s, when
            // OnComplete fires.
            _killsContainer.DOFade(0, _killsFadeOutDuration)
                .SetDelay(_killsVisibleDuration + _killsDelay)
                .OnComplete(() =>
                {
                    OnComplete?.Invoke(this);
                });
        }

        public void Hide()
        {
            // Tweens targeting the transforms, canvas groups and skull are killed here, so none
            // keep running into the next use.
            _killsContainer.transform.DOKill();
            _damageContainer.transform.DOKill();
            _killsContainer.DOKill();
            _damageContainer.DOKill();
            _skull.DOKill();
            if (_skullImage != null)
            {
                _skullImage.DOKill();
            }

            // Positions and alphas return to their starting values so the next spawn begins from
            // rest.
            _damageContainer.transform.localPosition = Vector3.zero;
            _damageContainer.alpha = 0f;

            _killsContainer.transform.localPosition = Vector3.zero;
            _killsContainer.alpha = 0f;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// A Zenject memory pool whose four spawn arguments are passed straight to Initialize.
        /// </summary>
        public class Pool : MonoMemoryPool<Vector3, DamageResult, Vector2, bool, BattleDamageIndicator>
        {
            protected override void Reinitialize(Vector3 position, DamageResult damageResult, Vector2 direction, bool isMapEntity, BattleDamageIndicator item)
            {
                item.Initialize(position, damageResult, direction, isMapEntity);
            }

            /// <summary>
            /// Despawning hides the indicator, which kills its tweens and deactivates its
            /// GameObject.
            /// </summary>
            protected override void OnDespawned(BattleDamageIndicator item)
            {
                item.Hide();
            }
        }
    }
}
