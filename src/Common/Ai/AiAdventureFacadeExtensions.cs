/*
 * Extension methods that the AI layer uses to query adventure state: which interaction tiles a
 * team may step on, whether a door lets a team through, whether a door sits on a region's anchor
 * tile, a commander's fight score and essence tiers, per-entity pickup distance limits, magic gate
 * classification, and fixed per-resource thresholds. None of the classes hold state; every result
 * is computed from the facade, commander, definition, entity or enum value passed in. Several
 * methods build on each other: the commander overload of GetValidInteractionPositions resolves the
 * team and calls the team overload, both HasMulePotential overloads rely on IsMuleSkill, and
 * IsClosedGate calls IsGate. The resource threshold methods throw ArgumentOutOfRangeException for
 * any resource type they do not list.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Regions;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
    public static class AiAdventureFacadeExtensions
    {
        /// <summary>
        /// Resolves the commander's team through facade.Teams using commander.TeamId and hands it
        /// to the team overload, so both overloads apply the same occupancy filter.
        /// </summary>
        public static IEnumerable<Vector2Int> GetValidInteractionPositions( this ICommonAdventureFacade facade, IMapEntity entity , ICommanderState commander )
        {
            return facade.GetValidInteractionPositions(entity,  facade.Teams.Get( commander.TeamId ) );
        }

        public static IEnumerable<Vector2Int> GetValidInteractionPositions( this ICommonAdventureFacade facade, IMapEntity entity , ITeamState team )
        {
            // Starting from an empty sequence means an entity without an IInteractableComponent
            // yields no positions instead of null, so callers can enumerate the result directly.
            var positions = Enumerable.Empty<Vector2Int>();

            if( entity.TryGetComponent( out IInteractableComponent interactableComponent ) )
            {
                // Where is deferred, so the commander lookup and partnership test run when the
                // caller enumerates, against facade state at that moment; enumerating the result
                // twice repeats every lookup.
                positions = interactableComponent.CalculatedInteractionPoints
                .Where( p =>
                {
                    var commanderAtPosition = facade.Commanders.GetAtPoint( team.Id, p );

                    // A point is kept when no commander is found there, or when the found
                    // commander's team is in partnership with the looking team; a point held by a
                    // non-partner commander is dropped.
                    return commanderAtPosition == null || facade.Teams.IsInPartnership( team.Id, commanderAtPosition.TeamId );
                } );
            }

            return positions;
        }

        /// <summary>
        /// A Blocker or TownWallGate is passable unless its location reports being blocked for the
        /// looking team. A Gate passes unless it is a barrier whose status is Locked. Any other
        /// door type, or an entity lacking the expected components, counts as passable.
        /// </summary>
        public static bool IsPassable( this ICommonAdventureFacade facade, Door door, int lookingTeamId )
        {
            // The door's Hash, cast to int, is used as the map entity id in all three branches.
            if( door.DoorType is DoorType.Blocker )
            {
                var entity = facade.MapEntities.Get((int)door.Hash );

                // Both components must be present; if either is missing the branch falls through
                // to the final return true.
                if( entity.HasComponent<IStopSignComponent>() && entity.TryGetComponent<ILocationComponent>( out var locationComponent ) )
                {
                    return !locationComponent.IsBlockedFor( lookingTeamId );
                }
            }
            else if( door.DoorType is DoorType.Gate )
            {
                var entity = facade.MapEntities.Get( ( int )door.Hash );

                if( entity.TryGetComponent<IMagicGateCommonComponent>( out var clientSideMagicGateComponent ) )
                {
                    // Worked cases: a barrier whose status is Locked gives false; a barrier in any
                    // other status gives true; a non-barrier gate (see IsGateKey) gives true
                    // whatever its status. This is the negation of IsClosedGate for the same
                    // entity.
                    return !( clientSideMagicGateComponent.isBarrier && clientSideMagicGateComponent.GetStatus() == MagicGateStatus.Locked );
                }
            }
            else if( door.DoorType is DoorType.TownWallGate )
            {
                var entity = facade.MapEntities.Get((int)door.Hash );

                if( entity.HasComponent<ITownWallGateComponent>() && entity.TryGetComponent<ILocationComponent>( out var locationComponent ) )
                {
                    return !locationComponent.IsBlockedFor( lookingTeamId );
                }
            }

            // Hostile doors are among the types that reach here, so a hostile commander never
            // makes this method report a blocked door.
            return true;
        }

        /// <summary>
        /// True only when the door's commander or map entity stands exactly on the region's first
        /// tile, so each door region is matched to the single door anchored at that tile.
        /// </summary>
        public static bool IsMainRegionDoor<T>( this ICommonAdventureFacade facade, Door door, IRegion<T> region ) where T : new()
        {
            // Both guards must pass: the door type must be one that can act as a region door, and
            // the region must be flagged as a door region; otherwise the result is false without
            // any lookup.
            if( !door.CanBeRegionDoor() || !region.IsDoorRegion )
            {
                return false;
            }

            // Tiles[0] is the region's anchor position; this step expects a door region to hold at
            // least one tile.
            var regionPosition = region.Tiles[ 0 ];

            switch( door.DoorType )
            {
                case DoorType.Hostile:
                {
                    // For a Hostile door the Hash is treated as a commander id rather than a map
                    // entity id.
                    var commander = facade.Commanders.Get( ( int )door.Hash );

                    return commander.Position == regionPosition;
                }
                case DoorType.Gate:
                case DoorType.Blocker:
                case DoorType.TownWallGate:
                {
                    // Gate, Blocker and TownWallGate doors share one lookup, using the Hash as a
                    // map entity id, just as IsPassable does.
                    var entity = facade.MapEntities.Get((int)door.Hash );

                    return entity.Position == regionPosition;
                }
                default:
                    // Any door type that passes CanBeRegionDoor but is not one of the four handled
                    // cases throws here rather than returning false.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts the map entity enum to its ushort blueprint id so callers can use the enum with
        /// the underlying GetAllOfType.
        /// </summary>
        public static IEnumerable<IMapEntity> GetAllOfType(this Gamestate.Facade.ICommonMapEntityFacade facade, AdventureMapEntities blueprintId)
        {
            return facade.GetAllOfType((ushort)blueprintId);
        }
    }

    public static class AiCommanderDefinitionExtensions
    {
        /// <summary>
        /// Stops at the first skill that IsMuleSkill accepts; a definition with no skills, or with
        /// none of the seven mule skill types, returns false.
        /// </summary>
        public static bool HasMulePotential( this ICommanderDefinition definition )
        {
            foreach( var skill in definition.Skills )
            {
                if( skill.IsMuleSkill() )
                {
                    return true;
                }
            }

            return false;
        }
    }

    public static class AiCommanderStateExtensions
    {
        /// <summary>
        /// Worked example: Level 5, Offense 20, Defense 10 gives value = 5 + (20 + 7) / 10 = 7.7;
        /// troop modifiers summing to 3 and Command 6 then give (7.7 + 3) * 6 * 0.1 = 6.42. A
        /// Command of 0 makes the score 0 however high the other stats are.
        /// </summary>
        public static float GetFightScore( this ICommanderState commander )
        {
            var value = commander.Level + ( commander.Stats.Offense.GetValue() + ( commander.Stats.Defense.GetValue() * 0.7f ) ) / 10;

            // Only troop-related modifier types pass the filter and their AmountToAdd values are
            // summed; with no matching modifiers the sum is 0 and the score depends only on level
            // and stats.
            var modifierValue = commander.BacteriaModifiers
                .Where( m =>
                {
                    switch( m.Type )
                    {
                        case Bacterias.BacteriaModifierType.TroopAttacks:
                        case Bacterias.BacteriaModifierType.TroopDamage:
                        case Bacterias.BacteriaModifierType.TroopDefense:
                        case Bacterias.BacteriaModifierType.TroopInitiative:
                        case Bacterias.BacteriaModifierType.TroopMeleeAttackResistance:
                        case Bacterias.BacteriaModifierType.TroopMeleeOffense:
                        case Bacterias.BacteriaModifierType.TroopMovement:
                        case Bacterias.BacteriaModifierType.TroopRangedAttackResistance:
                        case Bacterias.BacteriaModifierType.TroopRangedOffense:
                        case Bacterias.BacteriaModifierType.TroopRetaliations:
                        case Bacterias.BacteriaModifierType.TroopHealth:
                        case Bacterias.BacteriaModifierType.TroopRangedRange:
                        case Bacterias.BacteriaModifierType.TroopEssenceOrder:
                        case Bacterias.BacteriaModifierType.TroopEssenceCreation:
                        case Bacterias.BacteriaModifierType.TroopEssenceChaos:
                        case Bacterias.BacteriaModifierType.TroopEssenceArcana:
                        case Bacterias.BacteriaModifierType.TroopEssenceDestruction:
                        case Bacterias.BacteriaModifierType.TroopSpellDamageResistance:
                        case Bacterias.BacteriaModifierType.TroopMaxTroopSize:
                        case Bacterias.BacteriaModifierType.TroopDeadlyRange:
                        case Bacterias.BacteriaModifierType.TroopMeleeRange:
                        case Bacterias.BacteriaModifierType.TroopAttacksOfOpportunity:
                            return true;
                        default:
                            return false;
                    }
                } )
                .Sum( m => m.AmountToAdd );

            return ( value + modifierValue) * commander.Stats.Command.GetValue() * ( 1f / 10f ) ;
        }

        /// <summary>
        /// Makes one pass over the commander's skills, keeping only the five essence skills, and
        /// tracks the highest and second-highest levels seen so far; primary collects every essence
        /// at the highest level and secondary every essence at the second-highest. essences maps
        /// each essence type to its level, with a later entry for the same type overwriting an
        /// earlier one.
        /// </summary>
        public static void CalculatePrimaryAndSecondaryEssenceTypes(this ICommanderState commander, out Dictionary<EssenceType, int> essences, out List<EssenceType> primaryEssenceTypes, out List<EssenceType> secondaryEssenceTypes )
        {
            essences = new Dictionary<EssenceType, int>();

            primaryEssenceTypes = new List<EssenceType>( 4 );
            secondaryEssenceTypes = new List<EssenceType>( 4 );

            // Both trackers start at 0, so the first essence skill above level 0 takes the level >
            // highestLevel branch and becomes the sole primary, while a level-0 skill seen first
            // matches highestLevel and joins primary.
            var highestLevel = 0;
            var secondHighestLevel = 0;

            foreach (var skillReference in commander.Skills)
            {
                switch (skillReference.Skill)
                {
                    case SkillTypes.SkillOrder:
                    case SkillTypes.SkillCreation:
                    case SkillTypes.SkillChaos:
                    case SkillTypes.SkillArcana:
                    case SkillTypes.SkillDestruction:

                        var essenceType = skillReference.Skill.GetEssenceTypeFromSkillType();

                        var level = skillReference.Level;

                        essences[ essenceType ] = level;

                        // Levels below the current second-highest are recorded in essences but
                        // join neither list. Trace Order 2, Chaos 3, Arcana 2, Creation 1: Order
                        // becomes primary at 2; Chaos at 3 demotes Order to secondary; Arcana at 2
                        // joins secondary; Creation at 1 is skipped, leaving primary [Chaos] and
                        // secondary [Order, Arcana].
                        if( level >= secondHighestLevel )
                        {
                            if( level == highestLevel )
                            {
                                primaryEssenceTypes.Add( essenceType );
                            }
                            else if( level == secondHighestLevel )
                            {
                                secondaryEssenceTypes.Add( essenceType );
                            }
                            else if( level > highestLevel )
                            {
                                // A new highest level demotes the whole former primary list to
                                // secondary and drops the former secondary list, so the two lists
                                // always hold exactly two distinct level tiers.
                                secondaryEssenceTypes.Clear();
                                secondaryEssenceTypes.AddRange( primaryEssenceTypes );
                                secondHighestLevel = highestLevel;

                                primaryEssenceTypes.Clear();
                                primaryEssenceTypes.Add( essenceType );
                                highestLevel = level;
                            }
                            else
                            {
                                // A level between the two trackers replaces the secondary tier
                                // outright, e.g. with highest 3 and second 1, a level-2 skill
                                // leaves secondary holding only itself at 2.
                                secondaryEssenceTypes.Clear();
                                secondaryEssenceTypes.Add( essenceType );
                                secondHighestLevel = level;
                            }
                        }
                        
                        break;
                }
            }
        }

        public static bool HasMulePotential( this ICommanderState commander )
        {
            // Same test as the definition overload, applied to the commander's current skills.
            foreach( var skill in commander.Skills )
            {
                if( skill.IsMuleSkill() )
                {
                    return true;
                }
            }

            return false;
        }
    }

    public static class AiMapEntityExtensions
    {
        /// <summary>
        /// Maps each listed adventure map entity kind to a fixed distance limit from 2 to 30; any
        /// unlisted kind, or an entity that TryGetAdventureMapEntity cannot resolve, gets
        /// int.MaxValue.
        /// </summary>
        public static int GetMaxDistanceToPickUp( this IMapEntity entity )
        {
            if( entity.TryGetAdventureMapEntity( out var adventureMapEntity ) )
            {
                switch( adventureMapEntity )
                {
                    case AdventureMapEntities.Supplies:
                    case AdventureMapEntities.WinTheGameThroughRelics:
                    case AdventureMapEntities.PickupAndWinRelic01:
                    case AdventureMapEntities.PickupAndWinRelic02:
                    case AdventureMapEntities.PickupAndWinRelic03:
                    case AdventureMapEntities.MagitechRelic: 
                        return 2;
                    case AdventureMapEntities.PotionOfWarmth:
                    case AdventureMapEntities.Watchtower:
                    case AdventureMapEntities.PortalOfGlory:
                    case AdventureMapEntities.MageMusterpoint:
                    case AdventureMapEntities.ItemRediscovery:
                        return 3;
                    case AdventureMapEntities.PortalOfVengeance:
                        return 4;
                    case AdventureMapEntities.PotionOfWanderlust:
                    case AdventureMapEntities.ArtificialPalace:
                    case AdventureMapEntities.PortalBlue:
                    case AdventureMapEntities.MadMonkInv:
                        return 5;
                    case AdventureMapEntities.XpGift:
                    case AdventureMapEntities.HeroCagedAmber:
                    case AdventureMapEntities.HeroCagedGlimmerweave:
                    case AdventureMapEntities.HeroCagedOre:
                    case AdventureMapEntities.HeroCagedOre02:
                    case AdventureMapEntities.HeroCagedOre03:
                    case AdventureMapEntities.HeroCagedOre04:
                        return 6;
                    case AdventureMapEntities.TemporalSpire:
                    case AdventureMapEntities.MermaidNest:
                    case AdventureMapEntities.PixieNest:
                    case AdventureMapEntities.MadMonkNest:
                        return 7;
                    case AdventureMapEntities.PoisonedPond:
                    case AdventureMapEntities.StrangeHut:
                        return 8;
                    case AdventureMapEntities.Erudition:
                    case AdventureMapEntities.EnvoyNetwork:
                    case AdventureMapEntities.Education:
                    case AdventureMapEntities.DemonNest:
                    case AdventureMapEntities.StormDrake:
                    case AdventureMapEntities.DarkElvenForge:
                    case AdventureMapEntities.MobileTemple:
                        return 10;
                    case AdventureMapEntities.PixieMercenaries:
                    case AdventureMapEntities.CentaurMercenaries:
                    case AdventureMapEntities.TrollManure:
                    case AdventureMapEntities.ArcanaPlateau:
                    case AdventureMapEntities.UndeadMercenaries:
                        return 15;
                    case AdventureMapEntities.Spring:
                    case AdventureMapEntities.TrollResistance:
                    case AdventureMapEntities.HelmOfFrost:
                    case AdventureMapEntities.PortalOfUnfathomableDepths:
                        return 20;
                    case AdventureMapEntities.PortalGreen:
                        return 25;
                    case AdventureMapEntities.LibraryOfEnlightenment:
                    case AdventureMapEntities.FortressOfWar:
                    case AdventureMapEntities.MagicPortal:
                    case AdventureMapEntities.RockMonster:
                        return 30;
                    default:
                        // Unlisted kinds share the int.MaxValue value with entities that are not
                        // adventure map entities at all, so a caller cannot tell the two cases
                        // apart from the result.
                        return int.MaxValue;
                }
            }

            return int.MaxValue;
        }

        public static bool IsGateKey(this IMapEntity entity)
        {
            // An entity with a magic gate component that is not a barrier counts as a gate key;
            // IsGateKey and IsGate are exact opposites for any entity with that component, and
            // both are false without it.
            if (entity.TryGetComponent(out IMagicGateCommonComponent gate))
            {
                return !gate.isBarrier;
            }
            return false;
        }

        public static bool IsGate(this IMapEntity entity)
        {
            if (entity.TryGetComponent(out IMagicGateCommonComponent gate))
            {
                return gate.isBarrier;
            }
            return false;
        }

        public static bool IsClosedGate(this IMapEntity entity)
        {
            // IsGate already confirms the component exists, so the second TryGetComponent only
            // fetches it; a key whose status is Locked still returns false because it is not a
            // barrier.
            if( entity.IsGate() && entity.TryGetComponent( out IMagicGateCommonComponent gate ) )
            {
                return gate.GetStatus() == MagicGateStatus.Locked;
            }

            return false;
        }

        public static bool IsWinObjective( this IMapEntity entity )
        {
            // Either component on its own is enough to count the entity as a win objective.
            return entity.HasComponent<IBeaconComponent>() || entity.HasComponent<IPickupAndWinComponent>();
        }

        public static bool IsValidForAdventureRegion(this IMapEntity entity )
        {
            // The same component is what GetValidInteractionPositions reads interaction points
            // from, so only entities accepted here can yield interaction positions there.
            if( entity.HasComponent<IInteractableComponent>() )
            {
                return true;
            }

            return false;
        }
    }

    public static class AiResourceTypeExtensions
    {
        /// <summary>
        /// For every listed resource KeepAmount is above AmpleAmount, which is above
        /// ModerateAmount, e.g. Wood 60, 50, 20 and Gold 100,000, 50,000, 10,000.
        /// </summary>
        public static int AmpleAmount( this Economy.ResourceType type )
        {
            switch( type )
            {
                case Economy.ResourceType.Gold:
                    return 50_000;
                case Economy.ResourceType.Wood:
                    return 50;
                case Economy.ResourceType.Stone:
                    return 50;
                case Economy.ResourceType.AncientAmber:
                    return 25;
                case Economy.ResourceType.Glimmerweave:
                    return 25;
                case Economy.ResourceType.CelestialOre:
                    return 25;
                default:
                    throw new System.ArgumentOutOfRangeException( nameof( type ), type, "Ample amount definition missing" );
            }
        }

        public static int ModerateAmount( this Economy.ResourceType type )
        {
            switch( type )
            {
                case Economy.ResourceType.Gold:
                    return 10_000;
                case Economy.ResourceType.Wood:
                    return 20;
                case Economy.ResourceType.Stone:
                    return 20;
                case Economy.ResourceType.AncientAmber:
                    return 10;
                case Economy.ResourceType.Glimmerweave:
                    return 10;
                case Economy.ResourceType.CelestialOre:
                    return 10;
                default:
                    throw new System.ArgumentOutOfRangeException( nameof( type ), type, "Moderate amount definition missing" );
            }
        }

        public static int KeepAmount( this Economy.ResourceType type )
        {
            switch( type )
            {
                case Economy.ResourceType.Gold:
                    return 100_000;
                case Economy.ResourceType.Wood:
                case Economy.ResourceType.Stone:
                case Economy.ResourceType.AncientAmber:
                case Economy.ResourceType.Glimmerweave:
                case Economy.ResourceType.CelestialOre:
                    return 60;
                default:
                    throw new System.ArgumentOutOfRangeException( nameof( type ), type, "Keep amount definition missing" );
            }
        }

        /// <summary>
        /// Gold's stockpile amount is 0, while Wood and Stone use 60 and the three rare resources
        /// 30.
        /// </summary>
        public static int StockpileAmount( this Economy.ResourceType type )
        {
            switch( type )
            {
                case Economy.ResourceType.Gold:
                    return 0;
                case Economy.ResourceType.Wood:
                case Economy.ResourceType.Stone:
                    return 60;
                case Economy.ResourceType.AncientAmber:
                case Economy.ResourceType.Glimmerweave:
                case Economy.ResourceType.CelestialOre:
                    return 30;
                default:
                    throw new System.ArgumentOutOfRangeException( nameof( type ), type, "Stockpile amount definition missing" );
            }
        }

        /// <summary>
        /// Wood, Stone and the three rare resources have ample income set to twice their moderate
        /// income (8 vs 4, 4 vs 2), while Gold's is five times (5,000 vs 1,000).
        /// </summary>
        public static int AmpleIncome( this Economy.ResourceType type )
        {
            switch( type )
            {
                case Economy.ResourceType.Gold:
                    return 5_000;
                case Economy.ResourceType.Wood:
                case Economy.ResourceType.Stone:
                    return 8;
                case Economy.ResourceType.AncientAmber:
                case Economy.ResourceType.Glimmerweave:
                case Economy.ResourceType.CelestialOre:
                    return 4;
                default:
                    throw new System.ArgumentOutOfRangeException( nameof( type ), type, "Ample income definition missing" );
            }
        }

        public static int ModerateIncome( this Economy.ResourceType type )
        {
            switch( type )
            {
                case Economy.ResourceType.Gold:
                    return 1_000;
                case Economy.ResourceType.Wood:
                case Economy.ResourceType.Stone:
                    return 4;
                case Economy.ResourceType.AncientAmber:
                case Economy.ResourceType.Glimmerweave:
                case Economy.ResourceType.CelestialOre:
                    return 2;
                default:
                    throw new System.ArgumentOutOfRangeException( nameof( type ), type, "Moderate income definition missing" );
            }
        }
    }

    public static class AiSkillExtensions
    {
        /// <summary>
        /// Exactly seven skill types count as mule skills; any other skill type, including the
        /// essence skills, returns false.
        /// </summary>
        public static bool IsMuleSkill( this SkillReference skill )
        {
            switch( skill.Skill )
            {
                case SkillTypes.Cooking:
                case SkillTypes.Exploration:
                case SkillTypes.Mining:
                case SkillTypes.Sailing:
                case SkillTypes.Stealth:
                case SkillTypes.Logistics:
                case SkillTypes.Scouting:
                    return true;
                default:
                    return false;
            }
        }
    }
}
