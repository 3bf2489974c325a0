/*
 * Tracks how long a bacteria lasts, as a Type that picks the counting rule plus a Duration
 * counter. Callers count it down with DecreaseDuration or end it with Expire, and both set a dirty
 * flag that stays set until Clean is called. HasExpired recomputes expiry on every read and stores
 * the answer, so once a counted duration reaches zero it stays expired even if Duration is raised
 * later. GetLocalizedDuration and the editor visibility check branch on the same groups of Type
 * values.
 */
using System;
using SongsOfConquest.Common.Localization;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Bacterias
{
    [Serializable]
    public class BacteriaDuration
    {
        public BacteriaDurationType Type;

        /// <summary>
        /// Hidden in the level editor for types that never count down; see
        /// ShouldShowDurationNumberEditor.
        /// </summary>
        [LevelEditorShowIf(nameof(ShouldShowDurationNumberEditor))]
        public int Duration;

        private bool _hasExpired;
        private bool _isDirty;

        public bool HasExpired
        {
            get
            {
                // The getter writes the stored flag, so reading this property is what makes an
                // expiry stick.
                _hasExpired = CheckHasExpired();
                return _hasExpired;
            }
        }

        public bool IsDirty => _isDirty;

        /// <summary>
        /// True for the battle types counted in rounds or owner actions; adventure, permanent and
        /// single-use types are left off the panel.
        /// </summary>
        public bool ShowsOnBattleTroopStatusPanel => Type switch
        {
            BacteriaDurationType.BattleStackRound => true,
            BacteriaDurationType.BattleStackRoundWithTail => true,
            BacteriaDurationType.BattleRound => true,
            BacteriaDurationType.OwnerAttacks => true,
            BacteriaDurationType.OwnerAttacksOrUsedTroopAbility => true,
            BacteriaDurationType.OwnerWasAttacked => true,
            BacteriaDurationType.OwnerWasDamaged => true,
            _ => false,
        };

        public BacteriaDuration Copy()
        {
            // Only Type and Duration carry over, so the copy starts neither expired nor dirty,
            // even if this instance was.
            return new BacteriaDuration(Type, Duration);
        }

        public void Clean()
        {
            _isDirty = false;
        }

        public BacteriaDuration()
        {
        }

        public BacteriaDuration(BacteriaDurationType type, int duration = 0)
        {
            Type = type;
            Duration = duration;
            _hasExpired = false;
            _isDirty = false;
        }

        public void DecreaseDuration()
        {
            // There is no floor, so Duration can drop below zero, which the counted types treat as
            // expired just like zero.
            Duration -= 1;
            _isDirty = true;
        }

        /// <summary>
        ///   Forces expiring on this duration
        /// </summary>
        public void Expire()
        {
            _isDirty = true;
            _hasExpired = true;
        }

        private bool CheckHasExpired()
        {
            // Checked before the stored flag, so a Permanent duration reads as not expired even
            // after Expire().
            if (Type == BacteriaDurationType.Permanent)
            {
                return false;
            }

            if (_hasExpired)
            {
                return true;
            }

            // A counted type with Duration 1 expires after one DecreaseDuration (1 → 0).
            // BattleStackRoundWithTail, EntireBattle, Once and CurrentBattleStackTurn fall to
            // default and expire only through Expire().
            switch (Type)
            {
                case BacteriaDurationType.BattleStackRound:
                case BacteriaDurationType.BattleRound:
                case BacteriaDurationType.AdventureRound:
                case BacteriaDurationType.AdventureChapter:
                case BacteriaDurationType.AdventureTeamRound:
                case BacteriaDurationType.AdventureNumberOfBattles:
                case BacteriaDurationType.OwnerAttacks:
                case BacteriaDurationType.OwnerWasAttacked:
                case BacteriaDurationType.OwnerWasDamaged:
                case BacteriaDurationType.OwnerAttacksOrUsedTroopAbility:
                    return Duration <= 0;
                default:
                    return false;
            }
        }

        public string GetLocalizedDuration(ILocalizationHandler localizationHandler)
        {
            string duration;
            
            switch (Type)
            {
                case BacteriaDurationType.EntireBattle:
                case BacteriaDurationType.Permanent:
                case BacteriaDurationType.Once:
                    duration = string.Empty;
                    break;
                case BacteriaDurationType.BattleStackRound:
                case BacteriaDurationType.BattleRound:
                case BacteriaDurationType.AdventureRound:
                case BacteriaDurationType.AdventureChapter:
                case BacteriaDurationType.AdventureTeamRound:
                case BacteriaDurationType.AdventureNumberOfBattles:
                case BacteriaDurationType.OwnerAttacks:
                case BacteriaDurationType.OwnerWasAttacked:
                case BacteriaDurationType.OwnerWasDamaged:
                case BacteriaDurationType.BattleStackRoundWithTail:
                case BacteriaDurationType.OwnerAttacksOrUsedTroopAbility:
                    duration = string.Empty;
                    // The key is picked by Type and the plural form by Duration, which is also
                    // passed as the value shown in the text; for example BattleRound with Duration
                    // 3 uses the form for a count of 3.
                    duration += LocalizationStringExtensions.LocalizePlural($"Bacterias/Tooltip/Duration/{Type}", Duration, localizationHandler, Duration);
                    break;
                default:
                    duration = string.Empty;
                    // Types outside the listed groups, such as CurrentBattleStackTurn, get a fixed
                    // text with no count.
                    duration += $"Bacterias/Tooltip/Duration/{Type}".Localize(localizationHandler);
                    break;
            }

            return duration;
        }

        /// <summary>
        /// Debug string
        /// </summary>
        public override string ToString()
        {
            return $"[DurationType:{Type}, Duration:{Duration}]";
        }

        [ModestTree.Util.Preserve]
        private bool ShouldShowDurationNumberEditor()
        {
            return
                Type != BacteriaDurationType.Permanent &&
                Type != BacteriaDurationType.Once &&
                Type != BacteriaDurationType.EntireBattle &&
                Type != BacteriaDurationType.CurrentBattleStackTurn;
        }
    }
}
