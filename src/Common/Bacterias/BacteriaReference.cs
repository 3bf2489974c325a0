/*
 * Serializable data for an applied bacteria and its propagation filters. A
 * BacteriaPropagationFilter describes one condition on propagation, and its Troop and Status
 * fields matter only to their own filter types. Filters compare by type plus that one relevant
 * field. A BacteriaReference is one instance, holding an id, an optional parent id, its type,
 * duration, caster information and target type. BacteriaReferenceUtility and the Is* checks
 * classify a type only by its enum name and map it to a localization key.
 */
using System;
using System.Text.RegularExpressions;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Bacterias
{
    [Serializable]
    public class BacteriaPropagationFilter
    {
        [FormerlySerializedAs("_filterType")]
        public BacteriaPropagationFilterType FilterType = BacteriaPropagationFilterType.OnlyEnemies;

        [LevelEditorShowIf(nameof(FilterType), BacteriaPropagationFilterType.OnlyTroopOfType)]
        public TroopReference Troop = new TroopReference(0, 0, TroopUpgradeType.Upgraded);
        [LevelEditorShowIf(nameof(FilterType), BacteriaPropagationFilterType.OnlyWithStatus)]
        public BacteriaOwnerStatus Status;

        /// <summary>
        /// Filters of different types always compare false. OnlyTroopOfType compares Troop and
        /// OnlyWithStatus compares Status, while OnlyFriendly and OnlyEnemies match on type alone
        /// and ignore both fields. Any other filter type throws ArgumentOutOfRangeException, and a
        /// null otherFilter throws on its first access.
        /// </summary>
        public bool IsEqual(BacteriaPropagationFilter otherFilter)
        {
            if (otherFilter.FilterType != this.FilterType)
            {
                return false;
            }

            switch (this.FilterType)
            {
                case BacteriaPropagationFilterType.OnlyTroopOfType:
                    if (this.Troop == otherFilter.Troop)
                    {
                        return true;
                    }

                    break;
                case BacteriaPropagationFilterType.OnlyWithStatus:
                    if (this.Status == otherFilter.Status)
                    {
                        return true;
                    }
                    break;
                case BacteriaPropagationFilterType.OnlyFriendly:
                case BacteriaPropagationFilterType.OnlyEnemies:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();

            }

            return false;
        }
    }

    [Serializable]
    public class BacteriaReference
    {
        /// <summary>
        /// Set only by the constructor. The modifier-trace resolvers find a bacteria on its owner
        /// by this value.
        /// </summary>
        [SerializeField] [HideInInspector] private int _id;

        public int Id
        {
            get { return _id; }
        }

        /// <summary>
        /// -1 is the value when no parent is given, both here and in the constructor.
        /// </summary>
        [SerializeField] [HideInInspector] private int _parentId = -1;

        public int ParentId
        {
            get => _parentId;
        }

        [SerializeField] [HideInInspector] private BacteriaCasterInformation _casterInformation;

        public BacteriaCasterInformation CasterInformation
        {
            get { return _casterInformation; }
            set { _casterInformation = value; }
        }

        public int ScalingLevel
        {
            get => _casterInformation.ScalingLevel;
            set => _casterInformation.ScalingLevel = value;
        }

        public BacteriaTypes BacteriaType;
        public BacteriaDuration Duration;

        /// <summary>
        /// Takes SpellTargetType.Empty when the constructor is not given a target type.
        /// </summary>
        public SpellTargetType TargetType;

        public BacteriaReference(int id, BacteriaTypes bacteriaType, BacteriaDuration duration, BacteriaCasterInformation casterInformation, int parentID = -1,
            SpellTargetType targetType = SpellTargetType.Empty)
        {
            BacteriaType = bacteriaType;
            // A null duration throws ArgumentNullException; the other arguments are stored as
            // given.
            Duration = duration ?? throw new ArgumentNullException(nameof(duration));
            _parentId = parentID;
            _id = id;
            _casterInformation = casterInformation;
            TargetType = targetType;
        }


        /// <summary>
        /// Builds a new BacteriaDuration with the same type and length, so the copy's duration can
        /// change without affecting this one. Type, caster information and parent id are passed
        /// through under the new id.
        /// </summary>
        public BacteriaReference Copy(int newId)
        {
            var copiedDuration = new BacteriaDuration(Duration.Type, Duration.Duration);
            return new BacteriaReference(newId, BacteriaType, copiedDuration, CasterInformation, ParentId);
        }


        public override string ToString()
        {
            return $"[Type:{BacteriaType}, Duration:{Duration}, ParentID:{ParentId}, UID:{Id}, ScalingLevel:{ScalingLevel}]";
        }

        /// <summary>
        /// These checks go by the enum name alone: Skill, Trait and Specialization as prefixes, and
        /// Artifact and EssenceBurst anywhere in the name.
        /// </summary>
        public bool IsFromSkill()
        {
            return BacteriaType.ToString().StartsWith("Skill");
        }

        public bool IsFromArtifact()
        {
            return BacteriaType.ToString().Contains("Artifact");
        }
        public bool IsOnlyFirstRound()
        {
            return BacteriaType.ToString().Contains("EssenceBurst");
        }
		public bool IsFromTrait()
		{
			return BacteriaType.ToString().StartsWith("Trait");
		}

        public bool IsFromSpecialization()
        {
            return BacteriaType.ToString().StartsWith("Specialization");
        }
    }
    
    public static class BacteriaReferenceUtility
    {
        public static string GetLocalizationNameKey(this BacteriaReference bacteriaReference)
        {
            return GetLocalizationNameKey(bacteriaReference.BacteriaType);
        }

        public static string GetLocalizationNameKeyDescription(this BacteriaReference bacteriaReference)
        {
            return GetLocalizationNameKeyDescription(bacteriaReference.BacteriaType);
        }
        
        
        /// <summary>
        /// Only the first matching rule below strips its prefix, so order decides overlaps: a name
        /// that starts with Spell and contains Artifact takes the Spell branch. Artifact matches
        /// anywhere in the name and removes every Artifact and Bacteria substring.
        /// </summary>
        public static string GetLocalizationNameKey(BacteriaTypes bacteriaType)
        {
            string bacteriaName = bacteriaType.ToString();

            bool isSpell = false;
            bool isArtifact = false;
            bool isResearch = false;
            bool isTroopAbility = false;
            bool isCommanderSpecialization = false;
            bool isMapEntityEffect = false;
            bool isSkill = false;
            bool isRandomEvent = false;

            string returnKey = bacteriaName;

            if (returnKey.StartsWith("Spell"))
            {
                returnKey = returnKey.Substring("Spell".Length);
                isSpell = true;
            }
            else if (returnKey.StartsWith("Trait"))
            {
                // Trait and Commander names only lose their prefix and end up under the Bacterias/
                // root.
                returnKey = returnKey.Substring("Trait".Length);
            }
            else if (returnKey.StartsWith("Commander"))
            {
                returnKey = returnKey.Substring("Commander".Length);
            }
            else if (returnKey.StartsWith("Skill"))
            {
                returnKey = returnKey.Substring("Skill".Length);
                isSkill = true;
            }
            else if (returnKey.StartsWith("MapEntity"))
            {
                returnKey = returnKey.Substring("MapEntity".Length);
                isMapEntityEffect = true;
            }
            else if (returnKey.StartsWith("Specialization"))
            {
                // The remaining name is discarded for specializations, which all get one shared
                // key below.
                returnKey = returnKey.Substring("Specialization".Length);
                isCommanderSpecialization = true;
            }
            else if (returnKey.Contains("Artifact"))
            {
                returnKey = returnKey.Replace("Artifact", string.Empty).Replace("Bacteria", string.Empty);
                isArtifact = true;
            }
            else if (returnKey.StartsWith("Research"))
            {
                returnKey = returnKey.Substring("Research".Length);
                isResearch = true;
            }
            else if (returnKey.StartsWith("TroopAbility"))
            {
                returnKey = returnKey.Substring("TroopAbility".Length);
                isTroopAbility = true;
            }
            else if (returnKey.StartsWith("RandomEvent"))
            {
                returnKey = returnKey.Substring("RandomEvent".Length);
                isRandomEvent = true;
            }
            
            // Digits and hyphens are removed after prefix stripping, so a value named
            // SkillStrength2 would become Strength and map to Skills/Strength.
            returnKey = Regex.Replace(returnKey, @"[\d-]", string.Empty);

            // Returns are chosen by flag. Names that matched no rule fall through to Bacterias/
            // plus the whole name without digits or hyphens.
            if (isArtifact)
            {
                return "Artifacts/" + returnKey + "/Name";
            }    
            
            if (isResearch)
            {
                return "Research/" + returnKey;
            }
            
            if (isSkill)
            {
                return "Skills/" + returnKey;
            }
            
            if (isTroopAbility)
            {
                return "Units/Abilities/" + returnKey;
            }

            if (isMapEntityEffect)
            {
                return "MapEntities/Effect/" + returnKey;
            }
            
            if (isCommanderSpecialization)
            {
                return "Commanders/SpecializationIsSource";
            }

            if (isRandomEvent)
            {
                return "RandomEvents/" + returnKey;
            }

            return (isSpell ? "Spells/" : "Bacterias/") + returnKey;
        }

        /// <summary>
        /// Appends /Description to the name key, so Skills/Strength becomes
        /// Skills/Strength/Description, and specializations all share one description key.
        /// </summary>
        public static string GetLocalizationNameKeyDescription(BacteriaTypes bacteriaType)
        {
            return GetLocalizationNameKey(bacteriaType) + "/Description";
        }
    }
}
