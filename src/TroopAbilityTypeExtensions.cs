/*
 * Maps troop ability types to battle presentation details: whether an ability is a support action,
 * which animation name to play, which special effects go with entering, exiting, attacking and
 * stepping, and how ability commands are sequenced. Any type not named in a method gets the
 * default of false, None or its own name.
 */
namespace SongsOfConquest
{
    public static class TroopAbilityTypeExtensions
    {
        /// <summary>
        /// Seven abilities count as support; adding one here also changes its animation name.
        /// </summary>
        public static bool IsSupport(this TroopAbilityType type)
        {
            return type switch
            {
                TroopAbilityType.Bombard => true,
                TroopAbilityType.BattleDrums => true,
                TroopAbilityType.Bugle => true,
                TroopAbilityType.Cheer => true,
                TroopAbilityType.Laugh => true,
                TroopAbilityType.MouseShuffle => true,
                TroopAbilityType.Inspire => true,
                _ => false,
            };
        }
        
        public static string GetAnimationName(this TroopAbilityType type)
        {
            // Checked before SquigDart, so every support ability plays "PlayInstrument"; any other
            // type uses its own name as the animation name.
            if (type.IsSupport())
                return "PlayInstrument";
            if (type == TroopAbilityType.SquigDart)
                return "RangedAttack";
            return type.ToString();
        }

        /// <summary>
        /// Only Phase has enter and exit effects, the pair PhaseEnter and PhaseExit.
        /// </summary>
        public static BattleSpecialEffectType GetEnterEffect(this TroopAbilityType type)
        {
            if (type == TroopAbilityType.Phase)
            {
                return BattleSpecialEffectType.PhaseEnter;
            }

            return BattleSpecialEffectType.None;
        }

        public static BattleSpecialEffectType GetExitEffect(this TroopAbilityType type)
        {
            if (type == TroopAbilityType.Phase)
            {
                return BattleSpecialEffectType.PhaseExit;
            }

            return BattleSpecialEffectType.None;
        }

        public static BattleSpecialEffectType GetAttackTriggerEffect(this TroopAbilityType type)
        {
            if (type == TroopAbilityType.SquigDart)
                return BattleSpecialEffectType.SquigDartAttack;
            return BattleSpecialEffectType.None;
        }

        public static BattleSpecialEffectType GetFootstepEffect(this TroopAbilityType type)
        {
            if (type == TroopAbilityType.MouseTrip)
                return BattleSpecialEffectType.MouseTripFootstep;
            return BattleSpecialEffectType.None;
        }

        /// <summary>
        /// SquigDart and MouseTrip are the only types whose commands wait for completion.
        /// </summary>
        public static bool ShouldCommandsWaitForCompletion(this TroopAbilityType type)
        {
            return type switch
            {
                TroopAbilityType.SquigDart => true,
                TroopAbilityType.MouseTrip => true,
                _ => false
            };
        }

        /// <summary>
        /// Only MouseTrip ignores the ability-begun command, and it also waits for completion.
        /// </summary>
        public static bool IgnoreAbilityBegunCommand(this TroopAbilityType type)
        {
            return type switch
            {
                TroopAbilityType.MouseTrip => true,
                _ => false
            };
        }
    }
}
