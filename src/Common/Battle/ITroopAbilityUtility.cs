/*
 * Troop ability checks and lookups. It tests whether a troop meets an ability's requirements and
 * whether a position or target is valid. It also gives a troop's ability type and definition, and
 * details for an ability type.
 */
using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public interface ITroopAbilityUtility
    {
        /// <summary>
        /// The short overload takes only a troop id. The long one takes the troop, a position, an
        /// explicit ability definition and an optional target.
        /// </summary>
        bool GetDoesMeetRequirementsForAbility(int troopId, Vector2Int? targetPosition = null);
        bool GetDoesMeetRequirementsForAbility(IBattleTroopState troop, Vector2Int position, ITroopAbilityDefinition ability,
            Vector2Int? targetPosition = null);

        bool IsValidForAbility(IBattleTroopState troop, Vector2Int? position);
        bool IsValidForAbility(IBattleTroopState troop, ITroopAbilityDefinition ability, Vector2Int? position);
        bool IsValidTargetForAbility(IBattleTroopState troop, Vector2Int? targetPosition);
        bool IsValidTargetForAbility(IBattleTroopState troop, ITroopAbilityDefinition ability, Vector2Int? targetPosition);
        /// <summary>
        /// This overload takes a position besides the troop and the definition, and then the
        /// optional target.
        /// </summary>
        bool IsValidTargetForAbility(IBattleTroopState troop, Vector2Int position, ITroopAbilityDefinition ability, Vector2Int? targetPosition);
        TroopAbilityType GetAbilityTypeForTroop(int troopId);

        ITroopAbilityDefinition GetAbilityDefinition(int troopId);
        ITroopAbilityDefinition GetAbilityDefinition(TroopAbilityType abilityType);

        /// <summary>
        /// hotKey is optional and defaults to null.
        /// </summary>
        TroopAbilityDetails GetDetails(TroopAbilityType abilityType, string hotKey = null);
    }
}
