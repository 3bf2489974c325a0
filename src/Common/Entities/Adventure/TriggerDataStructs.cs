/*
 * Enums and small structs shared by adventure triggers and map entities. They cover trigger kinds,
 * interaction effects and restrictions, and claim, ban, teleport, guard, spawn point and town
 * restriction options. They also cover story actor, objective, message, landscaper and magic gate
 * settings, plus a queued command record. Many enums carry explicit numbers with gaps and aliases,
 * so a member is identified by its number, not its position.
 */
using System;
using Fennelia.Cartography.Ranged;
using Fennelia.Cartography.Serialization;
using Fennelia.Networking;
using Fennelia.Utilities;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Every member has an explicit number, so adding a member leaves the others unchanged, while
    /// renumbering one changes what an existing value means.
    /// </summary>
    [Serializable]
    public enum TriggerType
    {
        Message = 0,
        Dialogue = 1,
        Reward = 2,
        Penalty = 3,
        UnbanCommander = 4,
        UnbanBuilding = 5,
        RemoveTrigger = 6,
        StoryActor = 11,
        StoryObjective = 12,
        GameOver = 13,
        Landscaper = 14,
        Music = 15,
        AutoSave = 16,
        Signal = 17,
        ConvertCommander = 18,
        SpawnCommander = 19,
        Teleport = 20,
        GatherCommanders = 21,
        KillTeam = 22,
        IsBroken = 23,
        Claim = 24,
        RemoveCommander = 25,
        EndTurn = 26,
        GameConfig = 27,
        Atmosphere = 28,
        GameCriteriaVariable = 29,
        StopSign = 30,
        MagicGate = 31,
        PlaySound = 32,
        SpawnHostile = 33,
        FadeToBlack = 34,
        Portal = 35,
        Pause = 36,
        KillHostile = 37,
        MapEntity = 38,
        Tutorial = 39,
        SpecialEffect = 40,
        HostileGrowth = 41,
        PreventWallConstruction = 42,
        TownRestriction = 43,
    }

    public enum InteractionEffect
    {
        /// <summary>
        /// Destroy is 0, so an unset InteractionEffect field means Destroy.
        /// </summary>
        Destroy = 0,
        LeaveBlocking = 1,
        LeavePassable = 2
    }

    public enum InteractionRestrictionType
    {
        Once = 0,
        OncePerInterval = 1,
        OncePerCommander = 2,
        OncePerCommanderPerInterval = 3,
        DoesNotOwnBacteria = 4,
        OnceOnlyForACommander = 5,
        /// <summary>
        /// None and Never stand apart at 99 and 100, above the range 0 to 5 used by the other
        /// members.
        /// </summary>
        None = 99,
        Never = 100
    }
    
    public enum NoChangeClaimMode
    {
        Nothing = 0,
        Break = 2,
        /// <summary>
        /// Ignore equals Nothing, both 0, so a switch can have a case for only one of them.
        /// </summary>
        Ignore = Nothing,
    }

    public enum UnbanCommanderTriggerDataType
    {
        Unban = 0,
        Ban = 1
    }

    public enum TeleportUseRestriction
    {
        All = 0,
        PartnersAndOwner = 1,
        OwnerOnly = 2,
    }

    public enum IsGuardedType
    {
        Disabled = 0,
        Specified = 1,
        Random = 2
    }

    public enum TroopSpawnPointType
    {
        /// <summary>
        /// No member is 0, so a zero-initialised value matches none of them, and Reserve is an
        /// alias of Unknown at 101.
        /// </summary>
        Default = 10,
        Defence = 20,
        
        Any = 100,
        Unknown = 101,
        Reserve = Unknown,
    }

    /// <summary>
    /// These three enums have no explicit values and number from 0 in declaration order, so
    /// RestrictBuildingWalls is 4 and reordering changes each member's number.
    /// </summary>
    public enum TownRestrictionTarget
    {
        Player,
        Ai
    }

    public enum TownRestrictionOperator
    {
        Add,
        Remove
    }

    public enum TownRestrictions
    {
        RestrictTownLevelUp,
        RestrictBuildingLevelUp,
        RestrictSellingBuildings,
        RestrictBuildingBuildings,
        RestrictBuildingWalls,
    }


    /// <summary>
    /// As a struct this is copied by value, but every copy shares the same ResponseClients array.
    /// </summary>
    public struct QueuedTriggerCommand
    {
        public bool IsRequest;
        public ICommandRequest Request;
        public ICommandResponse Response;
        public Fennelia.Networking.Commands.ResponseProcessType ResponseProcessType;
        public int[] ResponseClients;
    }

    public enum StoryActorType
    {
        Wielder = 0,
        Troop = 1,
        Prisoner = 2
    }
    
    public enum StoryActorPrisonerType
    {
        Human = 0,
        Rana = 20
    }

    [Serializable]
    public struct IsBrokenReference
    {
        /// <summary>
        /// NoReference is a marker value, whereas a default-constructed struct has a null name
        /// rather than NoReference.
        /// </summary>
        public const string NoReference = "NoReference";
        public string name;
    }
    
    public enum StoryObjectiveTriggerDataType
    {
        Simple = 0,
        Numbers = 1,
        Percentage = 2
    }

    public enum SpecialEffectTriggerMode
    {
        AtTriggeringWielder = 0,
        AtTrigger = 1,
        AtWaypoint = 2,
        AtNearestStoryActor = 3
    }
    
    public enum MessageType
    {
        LetterBoxStoryText = 0,
        StoryText = 1,
        HintPopup = 2,
        WielderText = 3,
    }
    
    public enum PortalTriggerType
    {
        TownPortal = 0,
        Town = TownPortal,
    }

    public enum LandscaperComponentMode
    {
        Default = 0,
        Growing = 1
    }

    public enum LandscaperDrawMode
    {
        Default = 0,
        /// <summary>
        /// The labels run from very high density at 1 to very low at 5, so a larger value names a
        /// sparser setting.
        /// </summary>
        Density_VeryHigh = 1,
        Density_High = 2,
        Density_Moderate = 3,
        Density_Low = 4,
        Density_VeryLow = 5
    }

    [Serializable]
    public struct MagicGateColorCollection
    {
        public Color bright;
        public Color normal;
        public Color dark;
    }
    
    public enum MagicGateStatus
    {
        Locked = 0,
        Unlocked = 1,
        /// <summary>
        /// Closed and Open are aliases of Locked and Unlocked, with values 0 and 1.
        /// </summary>
        Closed = Locked,
        Open = Unlocked,
    }

    public enum MagicGateColor
    {
        /// <summary>
        /// Numbering starts at 0, so a member's value is its number word minus one (Three is 2),
        /// and the eight members span 0 to 7.
        /// </summary>
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
        Five = 4,
        Six = 5,
        Seven = 6,
        Eight = 7
    }
}
