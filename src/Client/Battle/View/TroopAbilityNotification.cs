/*
 * Shows a one-shot pop-up for a troop ability. The icon scales up, then either docks at a given
 * position or shrinks away, while the ability name fades in and out. Each Show call ends by
 * destroying the notification's GameObject.
 */
using DG.Tweening;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Battle.View
{
    public class TroopAbilityNotification : MonoBehaviour
    {
        /// <summary>
        /// A shared static that delays the dock or shrink of the icon and the fade-out of the name.
        /// </summary>
        public static float DOCK_DELAY = 0.65f;
        
        [Header("Ability")]
        [SerializeField] private Image _troopAbilityIcon = null;
        [SerializeField] private UITextMesh _abilityNameText = null;
        
        [SerializeField] private CanvasGroup _nameCanvasGroup;

        public void Show(Vector3 endPosition, Sprite sprite, string abilityName, bool hasDuration)
        {
            _troopAbilityIcon.gameObject.SetActive(true);

            _troopAbilityIcon.sprite = sprite;
            _troopAbilityIcon.SetNativeSize();
            
            _troopAbilityIcon.DOKill();

            // The icon is reset to zero scale at its local origin, so the 2.5 scale-in starts from
            // nothing.
            _troopAbilityIcon.transform.localScale = Vector3.zero;
            _troopAbilityIcon.transform.localPosition = Vector3.zero;
            
            _troopAbilityIcon.transform.DOScale(2.5f, 0.2f).SetEase(Ease.OutBack);
            
            // With a duration, the icon settles to scale 1 and moves to endPosition in world
            // space; without one, it shrinks to zero.
            if (hasDuration)
            {
                _troopAbilityIcon.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetDelay(DOCK_DELAY);
                _troopAbilityIcon.transform.DOMove(endPosition, 0.2f).SetDelay(DOCK_DELAY);
            }
            else
            {
                _troopAbilityIcon.transform.DOScale(0f, 0.2f).SetEase(Ease.OutBack).SetDelay(DOCK_DELAY);
            }

            _abilityNameText.Text = abilityName;
            _nameCanvasGroup.alpha = 0f;
            _nameCanvasGroup.DOFade(1f, 0.15f);
            // The object is destroyed after DOCK_DELAY plus the 0.7 fade, about 1.35 after Show.
            _nameCanvasGroup.DOFade(0f, 0.7f).SetDelay(DOCK_DELAY).OnComplete(() =>
            {
                Destroy(gameObject);
            });

        }
    }
}
