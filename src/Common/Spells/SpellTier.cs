/*
 * One tier of a spell, holding its tier number, effect and target types, target count and circle
 * radius, bacteria, required commander skills, relative tiles, and teleport and summon settings.
 * IsCastedInstantly classifies the target type, and each private ShouldShow method returns a
 * condition built from EffectType and Target.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Spells {
    [System.Serializable]
    public class SpellTier {
        public int Tier;
        public SpellEffectType EffectType;
        public SpellTargetType Target;

        /// <summary>
        /// Unity loads values serialized under any of these three names into this field, which
        /// defaults to 1.
        /// </summary>
        [FormerlySerializedAs("enemyTargets")]
        [FormerlySerializedAs("friendlyTargets")]
        [FormerlySerializedAs("AmountOfTargets")]
        [SerializeField]
        public int _amountOfTargets = 1;

        public int AmountOfTargets => _amountOfTargets;

        [SerializeField]
        public int CircleRadius = 1;

        [SerializeField]
        public bool IncludeTilesOccupiedByTroops = false;

        public BacteriaTypes TargetBacteriaType;
        public List<SpellBacteria> Bacterias = new List<SpellBacteria>();

        public List<SkillReference> _requiredCommanderSkills = new List<SkillReference>();

        /// <summary>
        /// Defaults to a single (0, 0) offset.
        /// </summary>
        public List<Vector2Int> RelativeTargetTiles = new List<Vector2Int>() { new Vector2Int(0, 0) };

        public int MaxTeleportRange = 1;
        public SpellTeleportDestination TeleportDestination;
        public BattleSpecialEffectType BattleSpecialEffect = BattleSpecialEffectType.Fire;
        public BattleMapEntities MapEntityToSummon;

        public bool IsCastedInstantly()
        {
            // Returns true for target types that cover every matching troop or tile, or a
            // commander (AllFriendlies through EveryTile). Every other target, such as Enemy or
            // Tiles, gives false.
            switch (Target)
            {
                case SpellTargetType.AllFriendlies:
                case SpellTargetType.AllEnemies:
                case SpellTargetType.AllRangedFriendlies:
                case SpellTargetType.AllRangedEnemies:
                case SpellTargetType.AllWithBacteriaType:
                case SpellTargetType.FriendlyCommander:
                case SpellTargetType.EnemyCommander:
                case SpellTargetType.AllTroops:
                case SpellTargetType.EveryTile:
                    return true;
            }

            return false;
        }

        private bool ShouldShowAmountOfTargetsEditor()
        {
            // Returns true for any Summon, or for CreateTroopBattleSpecialEffect when Target is
            // Enemy, Friendly, RangedEnemy, RangedFriendly or Troop. The or-pattern binds to
            // Target before && and || are applied.
            return EffectType == SpellEffectType.Summon || (EffectType == SpellEffectType.CreateTroopBattleSpecialEffect && Target is SpellTargetType.Enemy or SpellTargetType.Friendly or SpellTargetType.RangedEnemy or SpellTargetType.RangedFriendly or SpellTargetType.Troop);
        }

        private bool ShouldShowCircleRadiusEditor()
        {
            return (EffectType == SpellEffectType.CreateTroopBattleSpecialEffect || EffectType == SpellEffectType.Summon) && Target == SpellTargetType.TilesInCircle;
        }

        private bool ShouldShowIncludeTilesOccupiedByTroops()
        {
            // Depends only on the two tile-based targets, whatever the EffectType.
            return Target == SpellTargetType.TilesInCircle || Target == SpellTargetType.Tiles;
        }

        private bool ShouldShowRelativeTargetTilesEditor()
        {
            // Covers every target except TilesInCircle, which ShouldShowCircleRadiusEditor covers
            // instead for this effect.
            return EffectType == SpellEffectType.CreateTroopBattleSpecialEffect && Target != SpellTargetType.TilesInCircle;
        }

        private bool ShouldShowTargetBacteriaTypeEditor()
        {
            return EffectType == SpellEffectType.CreateTroopBattleSpecialEffect && Target == SpellTargetType.AllWithBacteriaType;
        }

        private bool ShouldShowBacteriasEditor()
        {
            return EffectType == SpellEffectType.AddBacteria;
        }

        private bool ShouldShowMaxTeleportRangeEditor()
        {
            return EffectType == SpellEffectType.Teleport;
        }

        private bool ShouldShowTeleportDestinationEditor()
        {
            return EffectType == SpellEffectType.Teleport;
        }

        private bool ShouldShowSummonMapEntityEditor()
        {
            return EffectType == SpellEffectType.Summon;
        }

        private bool ShouldShowTargetTeleportWarning()
        {
            // Returns true for a Teleport whose Target is anything other than Enemy, Friendly or
            // Troop, for example Tiles.
            return EffectType == SpellEffectType.Teleport && Target != SpellTargetType.Enemy && Target != SpellTargetType.Friendly && Target != SpellTargetType.Troop;
        }
    }
}
