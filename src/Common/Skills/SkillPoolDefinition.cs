/*
 * Decides which skills a commander may pick or upgrade from a set of configured pools. A pool is
 * eligible when the commander meets its skill requirements and passes its level test. New
 * exclusive skills come only from the first eligible exclusive pool, while all eligible
 * non-exclusive pools are merged. Within a pool, only skills that are not yet owned, not banned
 * and whose own requirements are met are offered, always at level 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Skills
{
    [CreateAssetMenu(fileName = "SkillPoolDefinition", menuName = "Commanders/Skills/Skill Pool Definition")]
    public class SkillPoolDefinition : ManifestableObject, ISkillPoolDefinition
    {
        [SerializeField]
        List<Pool> _pools = new List<Pool>();

        public List<SkillReference> GetAvailableNonObtainedSkills(List<SkillReference> obtainedSkills, int commanderLevel, bool exclusive, bool ignoreLevelIntervals, Func<SkillTypes, bool> isSkillBanned )
        {
            var pools = GetEligiblePoolsForLevel(obtainedSkills, commanderLevel, ignoreLevelIntervals);
            var result = new List<SkillReference>();
            
            if (exclusive)
            {
                var eligibleExclusivePools = pools.Where(pool => pool.IsExclusive).ToArray();
                
                // One exclusive pool is expected per level; if several are eligible, the error is
                // logged and the first in list order is used.
                if (eligibleExclusivePools.Length > 1)
                    Debug.LogError($"Skillpool {(SkillPoolTypes)Id} contains more than one eligible exclusive skillpool! Level: {commanderLevel}");

                if (eligibleExclusivePools.Length > 0)
                    result.AddRange(GetSkillsFromPool(eligibleExclusivePools[0], obtainedSkills, isSkillBanned ));
                
                return result;
            }
            
            foreach (var pool in pools.Where(pool => !pool.IsExclusive))
                result.AddRange(GetSkillsFromPool(pool, obtainedSkills, isSkillBanned));

            // Removes repeats that SkillReference equality matches, which can arise when two
            // eligible pools list the same skill.
            return result.Distinct().ToList();
        }

        Pool[] GetEligiblePoolsForLevel(List<SkillReference> obtainedSkills, int commanderLevel,
            bool ignoreLevelIntervals)
        {
            return _pools.Where(x =>
            {
                var hasRequiredSkills = HasRequiredSkills(x.RequiresSkill, x.RequirementType, x.RequiredSkills, obtainedSkills);
                var evaluationResult = false;

                switch (x.EvaluationType)
                {
                    case Evaluation.LevelRange:
                        // Range bounds are inclusive, so the default 0 to 99 admits every level in
                        // that span.
                        evaluationResult = commanderLevel >= x.LevelRange.min && commanderLevel <= x.LevelRange.max;
                        break;
                    case Evaluation.LevelInterval:
                        // With start 8 and interval 8, levels 8, 16 and 24 pass, 12 passes only
                        // when intervals are ignored, and levels below 8 never pass.
                        if (commanderLevel == x.LevelIntervalStartLevel)
                            evaluationResult = true;
                        else if (commanderLevel > x.LevelIntervalStartLevel)
                            evaluationResult = (commanderLevel - x.LevelIntervalStartLevel) % x.LevelInterval == 0 || ignoreLevelIntervals ;
                        break;
                }

                return hasRequiredSkills && evaluationResult;
            }).ToArray();
        }
        
        public bool IsUpgradable(SkillTypes skill, int commanderLevel, bool ignoreLevelIntervals)
        {
            // Non-exclusive skills can always be upgraded, and an exclusive one only at a level
            // where an eligible exclusive pool holds it. Pool requirements are checked here
            // against an empty skill list, so a pool that requires skills passes only under
            // RequireAll with an empty requirement list.
            if (IsExclusive(skill))
                return GetEligiblePoolsForLevel(new List<SkillReference>(), commanderLevel, ignoreLevelIntervals)
                    .Where(pool => pool.IsExclusive)
                    .Any(pool => pool.Skills.Any(poolSkill => poolSkill.Skill == skill));
            return true;
        }

        public bool IsExclusive(SkillTypes skill)
        {
            // True if any exclusive pool lists the skill, regardless of level.
            return _pools.Any(pool => pool.IsExclusive && pool.Skills.Any(poolSkill => poolSkill.Skill == skill));
        }

        public bool Contains(SkillTypes skill)
        {
            // Counts a listing in any pool, exclusive or not.
            return _pools.Any(pool => pool.Skills.Any(poolSkill => poolSkill.Skill == skill));
        }

        List<SkillReference> GetSkillsFromPool( Pool pool, List<SkillReference> obtainedSkills, Func<SkillTypes, bool> isSkillBanned)
        {
            var result = new List<SkillReference>();
            
            // If skill is not obtained, a level 1 variant is a valid result
            result.AddRange(pool.Skills.Where(x =>
                HasRequiredSkills(x.RequiresSkill, x.RequirementType, x.RequiredSkills, obtainedSkills) &&
                obtainedSkills.Count(y => y.Skill == x.Skill) == 0
                && !isSkillBanned(x.Skill)
            ).Select(x => new SkillReference(x.Skill, 1)));

            return result;
        }

        /// <summary>
        /// RequireAny needs one listed skill owned at or above its level, and RequireAll needs
        /// every one. Owning a required skill at level 3 meets a level 2 requirement, but owning it
        /// at level 1 does not.
        /// </summary>
        bool HasRequiredSkills(bool requiresSkill, SkillRequirementType requirementType, List<SkillReference> requiredSkills, List<SkillReference> obtainedSkills)
        {
            if (requiresSkill == false) // No requirements, always true
                return true;

            var result = false;
            switch (requirementType)
            {
                // We can evaluate skill + level
                case SkillRequirementType.RequireAny:
                    if (requiredSkills.Any(requiredSkill => obtainedSkills.Any(x => x.Skill == requiredSkill.Skill && x.Level >= requiredSkill.Level)))
                        result = true;
                    break;
                case SkillRequirementType.RequireAll:
                    result = requiredSkills.All(requiredSkill => obtainedSkills.Any(x => x.Skill == requiredSkill.Skill && x.Level >= requiredSkill.Level));
                    break;
                default:
                    // Any other requirement type throws rather than being treated as met.
                    throw new InvalidOperationException($"Coding Required in SkillPoolDefinition. {requirementType} not yet supported");
            }

            return result;
        }

        [Serializable]
        public class Pool
        {
            public string Name = "DefaultPool";
            public bool RequiresSkill = false;
            public SkillRequirementType RequirementType;
            public List<SkillReference> RequiredSkills;
            public Evaluation EvaluationType;
            /// <summary>
            /// Used only by LevelRange evaluation.
            /// </summary>
            public MinMax LevelRange = new MinMax(0,99);

            /// <summary>
            /// Used only by LevelInterval evaluation; the defaults make the pool eligible at level
            /// 8 and every 8 levels after.
            /// </summary>
            public int LevelIntervalStartLevel = 8;
            public int LevelInterval = 8;
            [Tooltip("If set to true, no other skills will be available when this is pool is eligible")]
            public bool IsExclusive = false;
            public List<PoolSkill> Skills = new List<PoolSkill>();
        }

        [Serializable]
        public class PoolSkill
        {
            public SkillTypes Skill;
            /// <summary>
            /// Per-skill requirements, checked against owned skills the same way as pool
            /// requirements.
            /// </summary>
            public bool RequiresSkill = false;
            public SkillRequirementType RequirementType;
            public List<SkillReference> RequiredSkills;
        }

        public enum Evaluation
        {
            LevelRange,
            LevelInterval,
        }

        public enum SkillRequirementType
        {
            RequireAny,
            RequireAll,
        }
    }
}
