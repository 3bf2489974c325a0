/*
 * Spell validity and targeting. CanCast and GetTargetsForSpell each accept either one target point
 * or a list of points. Only the list form of CanCast takes ignoreCost, which defaults to false.
 * The handler also checks teleport start-to-end pairs and summon tiles for a given tier.
 */
using System.Collections.Generic;
using SongsOfConquest.Utilities;
using UnityEngine;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Common.Spells
{
    public interface ICommonSpellHandler
    {
        bool CanCast(SpellTypes spellType, Vector2Int targetPoint);
        bool CanCast(SpellTypes spell, List<Vector2Int> targetPoints, bool ignoreCost = false);
        List<SpellTargetDefinition> GetTargetsForSpell(SpellTypes spellType, SpellTier tier, Vector2Int targetPoint);
        List<SpellTargetDefinition> GetTargetsForSpell(SpellTypes spell, SpellTier tier, List<Vector2Int> targetPoint);
        bool GetIsTeleportTileDestinationValid(Vector2Int startPos, Vector2Int endPos);
        bool IsValidSummonTileTarget(Vector2Int point, SpellTier spellTier);
    }
}
