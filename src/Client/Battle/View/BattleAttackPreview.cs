/*
 * Shows a tooltip next to a target troop with the current attacker's estimated damage and kills,
 * then types out an explanation of the modifiers behind the numbers after a delay. Show chooses
 * the tile the attack would come from and asks the battle facade for an AttackPreview. When the
 * target has Take Heart and can strike back first, it combines two previews. It then fills the
 * damage, kills and explanation texts and places the container with AnimateContainerAtTroop. The
 * three status variants show only a single line. Hide slides and fades the container out, and runs
 * whenever the command waiter begins a wait.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Fennelia.Cartography.Regions;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.View
{
    public class BattleAttackPreview : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _container;
        [SerializeField] private UITextMesh _damageText;
        [SerializeField] private GameObject _damageContainer;
        [SerializeField] private GameObject _killsContainer;
        [SerializeField] private UITextMesh _killsText;
        [SerializeField] private UITextMesh _additionalText;
        /// <summary>
        /// Seconds before the explanation starts typing. Any Show, status variant or Hide that
        /// calls StopAllCoroutines first cancels the pending coroutine.
        /// </summary>
        [SerializeField] private float _additionalTextDelay = 1f;
        /// <summary>
        /// Only the magnitudes are used: AnimateContainerAtTroop flips each axis by the sign of the
        /// direction it receives.
        /// </summary>
        [SerializeField] private Vector2 _offset = new Vector2(0, 25);

        [Inject] private IClientBattleFacade _battleFacade;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IClientSettings _clientSettings;
        [Inject] private IBattleViewManager _viewManager;
        [Inject] private ICameraLookup _cameraLookup;
        [Inject] private ICommandWaiter _commandWaiter;

        private void Awake()
        {
            // Hide does nothing unless the container is active, so this only fades out a container
            // that starts visible.
            Hide();
            _commandWaiter.OnBeginWait += HandleBeginWait;
        }

        private void OnDestroy()
        {
            _commandWaiter.OnBeginWait -= HandleBeginWait;
        }

        private void HandleBeginWait()
        {
            Hide();
        }

        public void ShowReloading(IBattleTroopState targetTroop)
        {
            // This cancels a pending AddAdditionalText, so an explanation delayed by an earlier
            // Show cannot replace the status line.
            StopAllCoroutines();
            _damageContainer.SetActive(false);
            _killsContainer.SetActive(false);
            _additionalText.Text = _localizationHandler.GetText("Battle/AttackPreview/Reloading");
            _additionalText.FontColor = FontColor.CadetBlue;

            // A zero direction means no offset, so the status sits at the target's chest position.
            AnimateContainerAtTroop(targetTroop, Vector3.zero);
        }

        public void ShowCannotUseRangedWhenNextToEnemy(IBattleTroopState targetTroop)
        {
            StopAllCoroutines();
            _damageContainer.SetActive(false);
            _killsContainer.SetActive(false);
            _additionalText.Text = _localizationHandler.GetText("Battle/AttackPreview/RangedNextToEnemy");
            _additionalText.FontColor = FontColor.CadetBlue;
            
            AnimateContainerAtTroop(targetTroop, Vector3.zero);
        }

        public void ShowInvulnerable(IBattleTroopState targetTroop)
        {
            StopAllCoroutines();
            _damageContainer.SetActive(false);
            _killsContainer.SetActive(false);
            _additionalText.Text = _localizationHandler.GetText("Battle/AttackPreview/Invulnerable");
            _additionalText.FontColor = FontColor.CadetBlue;

            AnimateContainerAtTroop(targetTroop, Vector3.zero);
        }
        
        /// <summary>
        /// Displays the attack preview for the troop at the specified position
        /// </summary>
        /// <param name="targetTroop">Troop for which the damage should be shown for</param>
        /// <param name="relativeDirectionFromSourceTroop">Position to which the attack preview will be relative to. If
        /// left empty, the preview will be displayed at the center of the troop.</param>
        public void Show(IBattleTroopState targetTroop,
            Vector3 relativeDirectionFromSourceTroop, bool forceIsWithinRange = false,
            bool forceIsWithinDeadlyRange = false, float damageMultiplier = 1, bool preventAdditionalText = false)
        {
            // An early return leaves any preview already on screen untouched; it does not hide it.
            if (targetTroop == null || _battleFacade.Troops.Current == null 
                                    || _commandWaiter.IsWaiting || !_clientSettings.UseDamagePreview)
            {
                return;
            }

            StopAllCoroutines();
            // This stops text that is still typing, so the cleared fields stay empty until the new
            // text is written.
            _additionalText.AbortWriteText();
            _additionalText.Text = string.Empty;
            _damageText.Text = string.Empty;
            _killsText.Text = string.Empty;

            var attackingTroop = _battleFacade.Troops.Current;

            // Ranged attackers are evaluated from their own tile. Melee attackers use the last
            // point of the path to their first melee attack position. An empty path falls back to
            // the current tile, so fromPosition.Value below always has a value.
            Vector2Int? fromPosition = null;
            if (_battleFacade.Troops.Current.GetCanAttackRanged())
            {
                fromPosition = attackingTroop.Position;
            }
            else
            {
                var pathToAttackPosition =
                    _battleFacade.Level.GetPathToFirstMeleeAttackPosition(attackingTroop, targetTroop.Position)
                        .ToArray();
                if (pathToAttackPosition.Any())
                {
                    fromPosition = pathToAttackPosition.Last().point.ToVector2Int();
                }
                else
                {
                    // Can't attack this troop, just show it like a ranged attack preview
                    fromPosition = attackingTroop.Position;
                }
            }
            
            AttackPreview attackPreview;

            // You are charged by an enemy: Take Heart
            if (!attackingTroop.Restrictions.Contains(BattleTroopRestriction.CantBeRetaliatedOn)
                && targetTroop.GetCanRetaliate() && targetTroop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.TakeHeart)
                && _battleFacade.Level.CanMeleeFromCurrentPosition(targetTroop, fromPosition.Value))
            {
                // The Take Heart branch first previews the target striking the attacker. Its kill
                // range is converted into how many attackers remain, clamped at 0. For example,
                // size 20 and kills of 3–8 give deadlyMin 17 (most remain) and deadlyMax 12
                // (fewest remain).
                var takeHeartPreview = _battleFacade.Troops.GetAttackPreview(targetTroop, attackingTroop,
                    DamageType.Melee,
                    true);

                var deadlyMin = Math.Max(0, attackingTroop.Stats.Size - takeHeartPreview.KillRange.min);
                var deadlyMax = Math.Max(0, attackingTroop.Stats.Size - takeHeartPreview.KillRange.max);

                var killMaxPreview = _battleFacade.Troops.GetAttackPreview(attackingTroop, targetTroop,
                    DamageType.Melee,
                    deadlyMax, targetTroop.Stats.Size, true,
                    extraMultiplier: damageMultiplier);
                // With no attackers left, this bound contributes zero damage and zero kills.
                if (deadlyMax == 0)
                {
					killMaxPreview.KillRange = default;
					killMaxPreview.DamageRange = default;
				}
				var killMinPreview = _battleFacade.Troops.GetAttackPreview(attackingTroop, targetTroop,
					DamageType.Melee,
					deadlyMin, targetTroop.Stats.Size, true,
					extraMultiplier: damageMultiplier);
                if (deadlyMin == 0)
                {
                    killMinPreview.KillRange = default;
                    killMinPreview.DamageRange = default;
                }

				// The result takes its lower bounds from the fewest-remaining preview and its
				// upper bounds from the most-remaining one. If these deal 10–30 and 15–40, the
				// preview shows 10–40. All other fields come from killMinPreview.
				attackPreview = killMinPreview;
                attackPreview.KillRange = new MinMax(killMaxPreview.KillRange.min, killMinPreview.KillRange.max);
                attackPreview.DamageRange = new MinMax(killMaxPreview.DamageRange.min, killMinPreview.DamageRange.max);
            }
            else
            {
                // This is the damage type the attack from fromPosition would actually have.
                var forceDamageType = BattleCalculator.GetDamageType(attackingTroop, fromPosition.Value,
                    targetTroop.Position, _battleFacade.Level);

                // The ranged overload is used only when the caller forces the in-range state, the
                // attacker can shoot, and the computed type is not melee. In every other case the
                // position-based overload decides.
                if (forceDamageType != DamageType.Melee && forceIsWithinRange
                                                        && attackingTroop.GetCanAttackRanged())
                {
                    attackPreview = _battleFacade.Troops.GetAttackPreview(attackingTroop, targetTroop,
                        DamageType.Ranged,
                        forceIsWithinRange, forceIsWithinDeadlyRange,
                        extraMultiplier: damageMultiplier);
                }
                else
                {
                    attackPreview = _battleFacade.Troops.GetAttackPreview(attackingTroop, targetTroop, fromPosition.Value);
                }
            }

            // An Undefined type means no attack is possible. The else branches then show either an
            // out-of-range note or nothing.
            if (attackPreview.DamageType != DamageType.Undefined)
            {
                // This shows one number when min equals max; otherwise a dash-joined range such as
                // "12–18".
                _damageText.Text = attackPreview.DamageRange.min.ToString();
                if (attackPreview.DamageRange.min != attackPreview.DamageRange.max)
                {
                    _damageText.Text += "–" + attackPreview.DamageRange.max;
                }

                _damageContainer.SetActive(true);
                // The kills row is hidden when no kill is possible. Its text was cleared above, so
                // no stale value remains.
                _killsContainer.SetActive(attackPreview.KillRange.max > 0);
                if (attackPreview.KillRange.max > 0)
                {
                    _killsText.Text = attackPreview.KillRange.min.ToString();
                    if (attackPreview.KillRange.min != attackPreview.KillRange.max)
                    {
                        _killsText.Text += "–" + attackPreview.KillRange.max;
                    }
                }

                // The explanation is written only for centered previews that have not been
                // suppressed. Directional previews show numbers only.
                if (!preventAdditionalText && relativeDirectionFromSourceTroop == Vector3.zero)
                {
                    // Bonuses (deadly range, positive highground, positive offense) are placed
                    // before penalties. Each piece starts with "\n", and TrimStart removes only
                    // the leading break.
                    var additionalText = CreateDeadlyRangeAttackMultiplierText(targetTroop, attackPreview);
                    var penaltyText =
                        CreateRangedHasMovedPenaltyText(attackPreview) +
                        CreateRangedIsBlockedPenaltyText(attackPreview) + 
                        CreateResistanceMultiplierText(attackPreview);

                    var highgroundText = CreateHighgroundMultiplierText(attackPreview, out var isPositiveHighground);
                    if (isPositiveHighground)
                    {
                        additionalText += highgroundText;
                    }
                    else
                    {
                        penaltyText += highgroundText;
                    }

                    var offenseText = CreateOffenseMultiplierText(targetTroop, attackPreview, out var isPositiveOffense);
                    if (isPositiveOffense)
                    {
                        additionalText += offenseText;
                    }
                    else
                    {
                        penaltyText += offenseText;
                    }
                    
                    additionalText = (additionalText + penaltyText).TrimStart('\n');
                    if (attackPreview.DamageType == DamageType.Melee)
                    {
                        // A RetaliationsLeft above 1000 shows the persistent description instead
                        // of a count.
                        if (targetTroop.RetaliationsLeft > 1000)
                        {
                            additionalText += "\n" + _localizationHandler.GetText("Bacterias/Persistent/Description");
                        }
                        else if (targetTroop.GetCanRetaliate())
                        {
                            additionalText += "\n" + _localizationHandler.GetText("Modifiers/Retaliations/Preview",
                                targetTroop.RetaliationsLeft);
                        }

                        // Only the first Take Heart entry is appended, in soft red.
                        foreach (var bacteria in targetTroop.Bacterias)
                        {
                            if (bacteria.BacteriaType == BacteriaTypes.TakeHeart)
                            {
                                additionalText += "\n" +
                                                  _localizationHandler.GetText(bacteria.GetLocalizationNameKeyDescription())
                                                      .SoftRed();
                                break;
                            }
                        }
                    }

                    // The whole explanation is wrapped in dark gray and typed after
                    // _additionalTextDelay. It is skipped if a later call stops coroutines first.
                    StartCoroutine(
                        AddAdditionalText(additionalText.Color(FontManifest.Load().GetColor(FontColor.DarkGray))));
                }
                
                AnimateContainerAtTroop(targetTroop, relativeDirectionFromSourceTroop);
            }
            else if (_battleFacade.Troops.Current.GetCanAttackRanged()
                     && !_battleFacade.Troops.GetIsWithinAttackRange(attackingTroop, targetTroop.Position,
                         DamageType.Ranged))
            {
                // This is reached when no attack is possible, the attacker is ranged, and the
                // target is outside ranged reach.
                _damageContainer.SetActive(false);
                _killsContainer.SetActive(false);
                _additionalText.Text = _localizationHandler.GetText("Battle/AttackPreview/OutOfRange");
                _additionalText.FontColor = FontColor.CadetBlue;

                AnimateContainerAtTroop(targetTroop, relativeDirectionFromSourceTroop);
            }
            else
            {
                // Any other impossible attack hides the tooltip.
                Hide();
            }
        }

        private void AnimateContainerAtTroop(IBattleTroopState troopAtPosition, Vector3 relativeDirectionFromSourceTroop)
        {
            _container.gameObject.SetActive(true);
            // Killing the old tweens without completing them stops a running Hide fade from firing
            // its OnComplete and deactivating the container just shown.
            _container.DOKill();
            transform.DOKill();

            var chestNode = _viewManager.GetTroopView(troopAtPosition.Id).CharacterNodes.IdleChestNode;
            var screenPosition = _cameraLookup.GetBrainCamera().WorldToScreenPoint(chestNode.position);

            // Calculate offset based on direction
            var offset = Vector3.zero;
            // Each axis takes the sign of the direction, and a zero component counts as negative.
            // With _offset (0, 25), a direction of (1, 0, 0) gives an offset of (0, −25).
            if (relativeDirectionFromSourceTroop.magnitude > 0)
            {
                offset.x = relativeDirectionFromSourceTroop.x > 0 ? _offset.x : -_offset.x;
                offset.y = relativeDirectionFromSourceTroop.y > 0 ? _offset.y : -_offset.y;
            }

            screenPosition += offset;

            // In the rightmost 20% of the screen, the pivot moves to the right edge so the box
            // grows leftward and stays on screen.
            var isAlignedRight = screenPosition.x > Screen.width * 0.8f;
            var rectTransform = _container.GetComponent<RectTransform>();

            // Shift left when beyond screen limits
            rectTransform.pivot = new Vector2(isAlignedRight ? 1 : 0, rectTransform.anchorMax.y);
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);

            // In the top 15% the box drops by 10% of the height. On a 1080-pixel screen, y 950
            // exceeds 918 and becomes 842.
            if (screenPosition.y > Screen.height * 0.85f)
            {
                screenPosition.y -= Screen.height * 0.1f;
            }

            // The box starts 1% of the screen width to the left and slides into place over 0.2 s.
            // Hide slides it the same distance to the right.
            transform.position = screenPosition + Vector3.left * (Screen.width * 0.01f);

            transform.DOMove(screenPosition, 0.2f)
                .SetEase(Ease.OutExpo);

            _container.alpha = 0f;
            _container.DOFade(1, 0.13f);
        }

        private IEnumerator AddAdditionalText(string AdditionalText)
        {
            yield return new WaitForSeconds(_additionalTextDelay);

            _additionalText.WriteText(AdditionalText);
        }

        private string CreateHighgroundMultiplierText(AttackPreview attackPreview, out bool isPositive)
        {
            // The multiplier is turned into a rounded percentage: 1.25 becomes +25% (highground)
            // and 0.9 becomes −10% (lowground). At 0, the method returns empty with isPositive
            // true, so nothing is appended.
            var percentageBonus = Mathf.RoundToInt((attackPreview.HighgroundMultiplier - 1) * 100);
            if (percentageBonus > 0)
            {
                isPositive = true;
                return "\n" + _localizationHandler.GetText("Battle/InspectTroop/AttackPreview/Highground",
                    GetPositivePercentageString(percentageBonus));
            }
            else if (percentageBonus < 0)
            {
                isPositive = false;
                return "\n" + _localizationHandler.GetText("Battle/InspectTroop/AttackPreview/Lowground",
                    GetNegativePercentageString(Mathf.Abs(percentageBonus)));
            }

            
            isPositive = true;
            return "";
        }

        private string CreateOffenseMultiplierText(IBattleTroopState defendingTroop, AttackPreview attackPreview, out bool isPositive)
        {
            // The current troop's offense for this damage type is compared with the target's
            // defense. A multiplier of 1.15 shows "+15%". Both signs use the same key, with
            // colored text.
            var offenseValue = BattleCalculator.GetOffenseValue(_battleFacade.Troops.Current, attackPreview.DamageType);
            var defenseValue = defendingTroop.Stats.Defense.GetValue();
            var percentageBonus =
                Mathf.RoundToInt(
                    (BattleCalculator.OffenseDefenseDamageMultiplier(offenseValue, defenseValue) -
                     1f)
                    * 100);

            if (percentageBonus > 0)
            {
                isPositive = true;
                return "\n" + _localizationHandler.GetText("Battle/InspectTroop/AttackPreview/OffenseDefenseMultiplier",
                           offenseValue, defenseValue,
                           GetPositivePercentageString(percentageBonus));
            }

            if (percentageBonus < 0)
            {
                isPositive = false;
                return "\n" + _localizationHandler.GetText("Battle/InspectTroop/AttackPreview/OffenseDefenseMultiplier",
                           offenseValue, defenseValue,
                           GetNegativePercentageString(Mathf.Abs(percentageBonus)));
            }

            isPositive = true;
            return "";
        }

        private string GetPositivePercentageString(int value)
        {
            return ("+" + value + "%").ColorPositive();
        }

        private string GetNegativePercentageString(int value)
        {
            return ("-" + value + "%").ColorNegative();
        }

        private string CreateDeadlyRangeAttackMultiplierText(IBattleTroopState defendingTroop, AttackPreview attackPreview)
        {
            if (attackPreview.DamageType == DamageType.Ranged &&
                _battleFacade.Troops.GetIsWithinDeadlyRange(_battleFacade.Troops.Current, defendingTroop.Position,
                    DamageType.Ranged))
            {
                // Deadly range applies only to ranged previews and is always described as +100%.
                var percentageBonus = 100;
                return "\n" + _localizationHandler.GetText("Battle/InspectTroop/AttackPreview/DeadlyRange",
                           GetPositivePercentageString(percentageBonus));
            }

            return "";
        }

        private string CreateRangedHasMovedPenaltyText(AttackPreview attackPreview)
        {
            if (attackPreview.DamageType == DamageType.Ranged &&
                _battleFacade.Troops.Current.GetDidMove() &&
                _battleFacade.Troops.Current.GetsRangedDamagePenaltyForMoving())
            {
                // This evaluates to 50 and is displayed as "−50%". It applies only when the ranged
                // troop moved and is subject to the moving penalty.
                var percentageBonus = Mathf.Abs(-50);
                return "\n" + _localizationHandler.GetText("Battle/InspectTroop/AttackPreview/RangedHasMoved",
                           GetNegativePercentageString(percentageBonus));
            }

            return "";
        }

        private string CreateRangedIsBlockedPenaltyText(AttackPreview attackPreview)
        {
            if (attackPreview.DamageType == DamageType.Ranged &&
                _battleFacade.Troops.IsShotBlocked(attackPreview.AttackerStateId, attackPreview.DefenderStateId,
                    out var firstEnemy))
            {
                var percentageBonus = Mathf.Abs(-50);
                return "\n" + _localizationHandler.GetText("Battle/InspectTroop/AttackPreview/RangedShotBlocked",
                           GetNegativePercentageString(percentageBonus));
            }

            return "";
        }

        private string CreateResistanceMultiplierText(AttackPreview attackPreview)
        {
            if (attackPreview.ResistanceMultiplier < 1)
            {
                // This describes only multipliers below 1. The cast truncates: 0.75 gives "−25%",
                // and 0.666 gives 33.4, shown as "−33%". Damage types other than melee and ranged
                // produce no text.
                var percentageBonus = (int) Mathf.Abs(attackPreview.ResistanceMultiplier * 100 - 100);
                var key = "Battle/InspectTroop/AttackPreview/";
                switch (attackPreview.DamageType)
                {
                    case DamageType.Melee:
                        key += "MeleeResistanceMultiplier";
                        break;
                    case DamageType.Ranged:
                        key += "RangedResistanceMultiplier";
                        break;
                    default:
                        return "";
                }

                return "\n" + _localizationHandler.GetText(key, GetNegativePercentageString(percentageBonus));
            }

            return "";
        }

        public void Hide()
        {
            // This returns early when already hidden, so repeated calls do not restart the fade or
            // cancel coroutines.
            if (!_container.gameObject.activeSelf )
            {
                return;
            }

            StopAllCoroutines();
            _additionalText.AbortWriteText();

            transform.DOMove(transform.position + Vector3.right * (Screen.width * 0.01f), 0.2f)
                .SetEase(Ease.OutExpo);

            // The container deactivates only when the fade completes. A later
            // AnimateContainerAtTroop kills this fade first, so the container stays active.
            _container.DOFade(0f, 0.2f)
                .OnComplete(() => _container.gameObject.SetActive(false));
        }
    }
}
