/*
 * Picks a wielder and queues a TeleportCommanderCommand request that moves it to a named teleport
 * node. Trigger uses either the commander that set off the trigger or one chosen by
 * FindSpecificWielder from the living commanders of Team, then calls TryTeleport. TryTeleport
 * resolves the node name through TryGetTeleportPosition, which tries a unique exact match, then a
 * unique partial match, and adjusts the tile if needed. TryGetTargetTeleport separately finds the
 * single map entity whose teleport component carries a given identifier. Failures are only logged,
 * and no request is queued for them.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class TeleportTriggerData
    {
        /// <summary>
        /// TryGetTeleportPosition rejects this marker in the same way as a null or empty
        /// identifier.
        /// </summary>
        public const String None = "NoTeleport";

        public TeleportTriggerType Type;

        [LevelEditorShowIf("Type", TeleportTriggerType.SpecificWielder)]
        public CommanderReference Wielder;

        public TeleportReference Reference;

        [LevelEditorAttribute("LevelEditor/Common/SuppressEffect")]
        public Boolean SuppressEffect;

        /// <summary>
        /// Team is only read when a wielder has to be searched for; the triggering wielder is
        /// passed in directly.
        /// </summary>
        [LevelEditorHideIf("Type", TeleportTriggerType.TriggeringWielder)]
        public StartingTeamType Team = StartingTeamType.Player1;
        
        /// <summary>
        /// Every value except TriggeringWielder is resolved by FindSpecificWielder among the living
        /// commanders of Team.
        /// </summary>
        public enum TeleportTriggerType
        {
            TriggeringWielder,

            SpecificWielder,

            WielderWithGreatestArmyValue,
            WielderWithSmallestArmyValue,

            WielderWithMostExperience,
            WielderWithLeastExperience,

            OldestWielder,
            YoungestWielder,
            RandomWielder,
        }

        /// <summary>
        /// The incoming commander is replaced whenever Type is not TriggeringWielder. A null
        /// result, such as from a team with no living commanders, logs a warning and queues
        /// nothing. On success the resolved location is discarded, because the queued request
        /// already carries it.
        /// </summary>
        public void Trigger(ICommonAdventureFacade facade, TriggeredCommandsContainer commandContainer, ICommanderState commander)
        {
            if (Type != TeleportTriggerType.TriggeringWielder)
            {
                commander = FindSpecificWielder(facade, Type, Team.GetTeamId(), Wielder);
            }

            if (commander == null)
            {
                Debug.LogWarning($"Unable to find Wielder to teleport to {Reference.name} (Type: {Type}, Team: {Team})");
                return;
            }

            if (!TryTeleport(facade, commandContainer, commander, TeleportSource.Trigger, Reference.name, SuppressEffect, out var message, out var _))
            {
                Debug.LogWarning(message);
            }
        }

        /// <summary>
        /// The query is lazy, so each branch enumerates the team afresh. OrderBy and
        /// OrderByDescending are stable, so ties go to the commander that GetForTeam yields first.
        /// For example, army values 300, 500 and 500 give the first 500 for GreatestArmyValue. A
        /// lower BirthNumber counts as older. TriggeringWielder throws, but Trigger never passes it
        /// here.
        /// </summary>
        private static ICommanderState FindSpecificWielder(ICommonAdventureFacade facade, TeleportTriggerType type, int teamId, CommanderReference reference)
        {
            var activeCommanders = from x in facade.Commanders.GetForTeam(teamId)
                                   where x.IsAlive
                                   select x;

            return type switch
            {
                TeleportTriggerType.TriggeringWielder => throw new InvalidOperationException($"Cannot find a specific wielder when the trigger type is {nameof(TeleportTriggerType.TriggeringWielder)}"),
                TeleportTriggerType.WielderWithGreatestArmyValue => activeCommanders.OrderByDescending(commander => facade.Commanders.GetArmyValue(commander.Id)).FirstOrDefault(),
                TeleportTriggerType.WielderWithSmallestArmyValue => (activeCommanders.OrderBy(commander => facade.Commanders.GetArmyValue(commander.Id)).FirstOrDefault()),
                TeleportTriggerType.WielderWithMostExperience => (activeCommanders.OrderByDescending(commander => commander.Stats.Experience).FirstOrDefault()),
                TeleportTriggerType.WielderWithLeastExperience => (activeCommanders.OrderBy(commander => commander.Stats.Experience).FirstOrDefault()),
                TeleportTriggerType.SpecificWielder => (reference == CommanderReference.Random ? activeCommanders.Random() : activeCommanders.FirstOrDefault(x => x.Reference == reference)),
                TeleportTriggerType.OldestWielder => (activeCommanders.OrderBy(commander => commander.BirthNumber).FirstOrDefault()),
                TeleportTriggerType.YoungestWielder => (activeCommanders.OrderByDescending(commander => commander.BirthNumber).FirstOrDefault()),
                TeleportTriggerType.RandomWielder => activeCommanders.Random(),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
            };
        }

        /// <summary>
        /// Returns true only when exactly one entity matches. Two or more matches log an error and
        /// return false, and zero matches return false without logging.
        /// </summary>
        public static Boolean TryGetTargetTeleport(ICommonAdventureFacade facade, String teleportNodeIdentifier, out IMapEntity entity)
        {
            IMapEntity[] entities = facade.MapEntities.GetAllEntitiesWithComponent<ITeleportComponent>()
                .Where(x => x.GetComponent<ITeleportComponent>().Identifier == teleportNodeIdentifier)
                .ToArray();

            if (entities.Count() == 1)
            {
                entity = entities.First();
                return true;
            }
            else if (entities.Count() > 1)
            {
                Debug.LogError($"Found multiple teleport nodes when searching for {teleportNodeIdentifier}");
                entity = null;
                return false;
            }

            entity = null;
            return false;
        }

        /// <summary>
        /// Checks run in a fixed order: empty or None, then the reserved words, then an exact
        /// match, then a partial match. For example, with the nodes Enemy1 and Enemy10, "enemy1"
        /// succeeds in the exact pass even though it is also a substring of Enemy10. On any failure
        /// result is Vector2Int.zero and message explains why, usually followed by the list of
        /// valid nodes.
        /// </summary>
        public static Boolean TryGetTeleportPosition(Int32 teamId, ICommonAdventureFacade facade, String teleportNodeIdentifier, out Vector2Int result, out String message)
        {
            if (String.IsNullOrEmpty(teleportNodeIdentifier) || teleportNodeIdentifier == None)
            {
                message = "Trying to find a teleport location where the identifier either was null or empty.";
                result = Vector2Int.zero;
                return false;
            }

            var teleportLookup = facade.MapEntities.GetAllTeleportIdentifiersAndLocations();

            // nudge tile one spot down if it's not a valid move destination
            // if that isn't valid either, fall back to a spawn point
            Vector2Int GetRealLocation(Vector2Int wantedLocation)
            {
                // A blocked tile such as (10,5) becomes (10,4) if that tile is a valid destination
                // for the team; otherwise the spawn point the level returns for (10,5) is used.
                var realLocation = wantedLocation;

                if (!facade.Level.IsValidMoveDestination(teamId, wantedLocation))
                {
                    var nudgedLocation = wantedLocation + new Vector2Int(0, -1);
                    if (facade.Level.IsValidMoveDestination(teamId, nudgedLocation))
                    {
                        realLocation = nudgedLocation;
                    }
                    else
                    {
                        realLocation = facade.Level.TryGetSpawnPoint(wantedLocation, teamId);
                    }
                }

                return realLocation;
            }

            // Logging stuff - for when things go wrong, or you just wanna list all the valid ones
            String LogMany()
            {
                var sb = new StringBuilder();
                sb.AppendLine("Valid teleport nodes:");
                foreach (var pair in teleportLookup)
                {
                    sb.AppendLine($" - {pair.Key} ({pair.Value})");
                }

                return sb.ToString();
            }

            // "list" and "help" in any case only return the node listing, so a node with either
            // name can't be reached by this lookup.
            if (teleportNodeIdentifier.ToLower() == "list" || teleportNodeIdentifier.ToLower() == "help")
            {
                result = Vector2Int.zero;
                message = LogMany();
                return false;
            }

            // First find a single matching identifier exactly
            var matchingCount = 0;
            Vector2Int exactLocation = default;
            // A second case-insensitive exact match returns a failure at once, and the partial
            // pass is never tried.
            foreach (var pair in teleportLookup)
            {
                if (String.Equals(pair.Key, teleportNodeIdentifier, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (matchingCount == 0)
                    {
                        exactLocation = pair.Value;
                        matchingCount++;
                        continue;
                    }

                    result = Vector2Int.zero;
                    message = "Found multiple teleport nodes when searching for a single " + teleportNodeIdentifier + "\n" + LogMany();
                    return false;
                }
            }

            if (matchingCount == 1)
            {
                result = GetRealLocation(exactLocation);
                message = String.Empty;
                return true;
            }

            // A partial match could be if a map contains multiple Armies like: Enemy1, Enemy2, Enemy3
            // And the only thing you actually care about is Enemy

            var partialMatchCount = 0;
            Vector2Int partialLocation = default;
            foreach (var pair in teleportLookup)
            {
                // The partial pass only runs when there was no exact match, and it also requires a
                // unique hit. With Enemy1 and Enemy2, searching for "enemy" fails as ambiguous.
                if (pair.Key.ToLower().Contains(teleportNodeIdentifier.ToLower()))
                {
                    if (partialMatchCount == 0)
                    {
                        partialLocation = pair.Value;
                        partialMatchCount++;
                        continue;
                    }

                    result = Vector2Int.zero;
                    message = "Found multiple teleport nodes when searching for " + teleportNodeIdentifier + "\n" + LogMany();
                    return false;
                }
            }

            if (partialMatchCount <= 0)
            {
                result = Vector2Int.zero;
                message = "Found no teleport node called " + teleportNodeIdentifier + "\n" + LogMany();
                return false;
            }

            // Also apply nudging to partial finds
            result = GetRealLocation(partialLocation);

            message = String.Empty;
            return true;
        }

        /// <summary>
        /// The request is only queued here, so the commander has not moved yet when this returns.
        /// On failure location is Vector2Int.zero and message holds the lookup error. On success
        /// message describes the teleport.
        /// </summary>
        public static Boolean TryTeleport(ICommonAdventureFacade facade, TriggeredCommandsContainer commandContainer, ICommanderState commander, TeleportSource source, String teleportNodeIdentifier, Boolean suppressEffect, out String message, out Vector2Int location)
        {
            if (TryGetTeleportPosition(commander.TeamId, facade, teleportNodeIdentifier, out location, out message))
            {
                // The name is fetched only for the success message.
                var wielderName = facade.Commanders.GetName(commander.Id);

                commandContainer.QueueRequest(new TeleportCommanderCommand.Request
                {
                    CommanderId = commander.Id,
                    Source = source,
                    Location = location,
                    SuppressEffect = suppressEffect
                });

                message = $"Teleporting {wielderName} to {teleportNodeIdentifier} at {location}";
                return true;
            }

            return false;
        }
    }
}
