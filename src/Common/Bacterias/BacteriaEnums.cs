/*
 * Serializable enums describing bacteria: owner statuses, propagation and its filters, the stat a
 * modifier changes, how the amount is applied, duration kinds and notification tone. Several enums
 * give explicit numbers out of source order or declare aliases. For those, the numeric value, not
 * the position or the name, identifies a member.
 */
using System;

namespace SongsOfConquest.Common.Bacterias
{
    [Serializable]
    public enum BacteriaOwnerStatus
    {
        /// <summary>
        /// The nine members take implicit values 0 to 8 in source order, so Human is the default.
        /// </summary>
        Human,
        Faey,
        Undead,
        Musician,
        Rana,
        Beast,
        Harima,
        Garrison,
        Ranged
    }

    [Serializable]
    public enum BacteriaPropagation
    {
        /// <summary>
        /// Implicit values run 0 to 4 in source order; Inheritance is the default.
        /// </summary>
        Inheritance,
        Commander,
        AllTroops,
        Global,
        Team,
    }

    [Serializable]
    public enum BacteriaPropagationFilterType
    {
        OnlyFriendly,
        OnlyEnemies,
        OnlyTroopOfType,
        OnlyWithStatus
    }

    [Serializable]
    public enum BacteriaPropagationFilterEvaluation
    {
        /// <summary>
        /// This enum is the type of IBacteriaModifier.FilterEvaluation, which sits beside its
        /// Filters list.
        /// </summary>
        AND,
        OR
    }

    [Serializable]
    public enum BacteriaModifierType
    {
        /// <summary>
        /// Values are explicit and grouped by what they act on, not by number. 33, 40 and 44 have
        /// no member, and casting those ints gives an unnamed value. Reusing an existing number
        /// would create an alias rather than a new member.
        /// </summary>
        TroopAttacks = 0,
        TroopDamage = 1,
        TroopDefense = 2,
        TroopInitiative = 3,
        TroopMeleeAttackResistance = 4,
        TroopMeleeOffense = 5,
        TroopMovement = 6,
        TroopRangedAttackResistance = 7,
        TroopRangedOffense = 8,
        TroopRetaliations = 9,
        /// <summary>
        /// 13 sits among the troop members, even though 10 to 12 belong to the commander members
        /// below.
        /// </summary>
        TroopHealth = 13,
        TroopRangedRange = 18,
        TroopDeadlyRange = 39,

        TroopEssenceOrder = 23,
        TroopEssenceCreation = 24,
        TroopEssenceChaos = 25,
        TroopEssenceArcana = 26,
        TroopEssenceDestruction = 27,

        TroopSpellDamageResistance = 34,
        TroopMaxTroopSize = 36,
        TroopMeleeRange = 41,
        TroopIgnoreZoneOfControl = 42,
        TroopDamageMultiplier = 47,
        TroopBlessed = 49,
        TroopAttacksOfOpportunity = 50,

        CommanderOffense = 10,
        CommanderDefense = 11,
        CommanderMovement = 12,

        CommanderCommand = 19,
        CommanderViewRadius = 21,

        CommanderEssenceOrder = 28,
        CommanderEssenceCreation = 29,
        CommanderEssenceChaos = 30,
        CommanderEssenceArcana = 31,
        CommanderEssenceDestruction = 32,

        CommanderSpellDamagePower = 35,
        CommanderPillageBonus = 37,
        CommanderXPMultiplier = 43,
        CommanderDiplomacyBonus = 45,
        CommanderTutorPercent = 46,
        CommanderEssenceLeech = 48,

        TeamSmallDwellingIncrease = 14,
        TeamMediumDwellingIncrease = 15,
        TeamLargeDwellingIncrease = 16,
        TeamAllDwellingIncrease = 17,
        TeamCommanderPopulationCap = 22,
        TeamBuildingConstructionsPerBase = 38,

        /// <summary>
        /// MapEntityMaxHealth takes 20, between TroopRangedRange (18) and CommanderViewRadius (21).
        /// </summary>
        MapEntityMaxHealth = 20
    }

    [Serializable]
    public enum BacteriaModifierChangeType
    {
        Apply,
        Remove,
        /// <summary>
        /// Added shares Apply's value 0, so Added == Apply holds. A switch cannot list both as
        /// separate cases, and ToString may print either name.
        /// </summary>
        Added = Apply,
    }

    [Serializable]
    public enum BacteriaModifierApplicationType
    {
        Value,
        /// <summary>
        /// Percentage is 1, while Value and its alias are 0.
        /// </summary>
        Percentage,
        /// <summary>
        /// Another name for Value: the amount is added as it is.
        /// </summary>
        Additive = Value,
    }

    [Serializable]
    public enum BacteriaDurationType
    {
        BattleStackRound = 0,
        /// <summary>
        /// BattleStackRoundWithTail is 13 though listed second, and OwnerAttacksOrUsedTroopAbility
        /// is 14, so every value from 0 to 14 has a member.
        /// </summary>
        BattleStackRoundWithTail = 13,
        BattleRound = 1,
        EntireBattle = 2,
        Permanent = 3,
        Once = 4,
        AdventureRound = 5,
        AdventureChapter = 6,
        AdventureTeamRound = 7,
        AdventureNumberOfBattles = 8,
        CurrentBattleStackTurn = 9,
        OwnerAttacks = 10,
        OwnerWasAttacked = 11,
        OwnerWasDamaged = 12,
        OwnerAttacksOrUsedTroopAbility = 14,
        /// <summary>
        /// BattleEnd equals EntireBattle (2), and NumberOfBattles equals AdventureNumberOfBattles
        /// (8), so each compares equal to that member.
        /// </summary>
        BattleEnd = EntireBattle,
        NumberOfBattles = AdventureNumberOfBattles,
    }

    [Serializable]
    public enum BacteriaNotificationType
    {
        /// <summary>
        /// None is 0, so a default value carries no notification.
        /// </summary>
        None,
        Positive,
        Negative,
    }
}
