/*
 * Resolves a claimable identifier to map entity ids and queues claim requests for a commander.
 * Trigger and the five-argument TryClaim pass the identifier to the lookup overload. That overload
 * lists every map entity carrying IClaimableComponent, then tries a case-insensitive exact match
 * before falling back to a substring match. Each matched id becomes one ClaimMapEntityCommand
 * request in the shared TriggeredCommandsContainer, so nothing is claimed until that container is
 * executed or copied into a response builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class ClaimTriggerData
    {
        /// <summary>
        /// Sentinel for no claim; the lookup treats it the same as a null or empty identifier and
        /// fails.
        /// </summary>
        public const string None = "NoClaim";

        public ClaimableReference Reference;

        public void Trigger(ICommonAdventureFacade facade, TriggeredCommandsContainer commandsContainer,
            ICommanderState commander)
        {
            // A failed lookup only logs its message as a warning, and no request is queued.
            if (!TryClaim(facade, commandsContainer, commander, Reference.identifier, out var message))
            {
                Debug.LogWarning(message);
            }
        }

        private struct ClaimEntry
        {
            public string Identifier;
            public int Id;
        }
        
        public static bool TryClaim(ICommonAdventureFacade facade, TriggeredCommandsContainer commandsContainer, ICommanderState commander, string identifier, out string message)
        {
            if (TryClaim(facade, identifier, out var results, out message))
            {
                var commanderName = facade.Commanders.GetName(commander.Id);
                foreach (var entryId in results)
                {
                    commandsContainer.QueueRequest(new ClaimMapEntityCommand.Request(commander.Id, entryId, ClaimMapEntityAction.Claim));
                    // The message is rewritten on every pass, so with several matches it names
                    // only the last claimed id.
                    message = $"{commanderName} claimed {identifier} (id:{entryId})";
                }

                return true;
            }
            return false;
        }
        
        public static bool TryClaim(ICommonAdventureFacade facade, string identifier, out int[] result, out string message)
        {
            if (string.IsNullOrEmpty(identifier) || identifier == None)
            {
                message = "Trying to find a claimable where the identifier either was null or empty.";
                // Every failure returns the single id -1 together with a message explaining it.
                result = new []{-1};
                return false;
            }
            
            var claimLookup = GetAllClaimables(facade);

            // The words list and help, in any letter case, are not searched for but answered with
            // the catalogue of valid identifiers, still reported as a failure.
            if (identifier.ToLower() == "list" || identifier.ToLower() == "help")
            {
                result = new []{-1};
                message = GetCreateListMessage();
                return false;
            }

            // Check for exact match
            var exact = claimLookup.Where(x => !string.IsNullOrEmpty(x.Identifier) && string.Equals(x.Identifier, identifier, StringComparison.OrdinalIgnoreCase)).ToArray();
            // An exact match wins over substring matches: with entities Fort and Fortress, fort
            // returns only Fort's id, while ort would return both.
            if(exact.Length > 0)
            {
                result = exact.Select(x => x.Id).ToArray();
                message = string.Empty;
                return true;
            }
            
            // Check for "contains"
            var matches = claimLookup.Where(x => x.Identifier.ToLower().Contains(identifier.ToLower())).ToArray();
            
            // Identifiers here are never null because GetAllClaimables turns null into an empty
            // string, and an empty identifier never contains the non-empty search text.
            if (matches.Length == 0)
            {
                // Find no match
                result = new []{-1};
                message = $"Found no claimable called {identifier}\n{GetCreateListMessage()}";
                return false;
            }

            result = matches.Select(x => x.Id).ToArray();
            message = string.Empty;
            return true;

            // Local function capturing claimLookup, so the catalogue lists the same snapshot the
            // search used.
            string GetCreateListMessage()
            {
                var builder = new StringBuilder();
                builder.AppendLine("Valid claimable:");
                foreach (var claimLookupEntry in claimLookup)
                {
                    builder.AppendLine(string.Format(" - {0} ({1})", claimLookupEntry.Identifier, claimLookupEntry.Id));
                }
                return builder.ToString();
            }
        }

        private static List<ClaimEntry> GetAllClaimables(ICommonAdventureFacade facade)
        {
            return facade.MapEntities.GetAllEntitiesWithComponent<IClaimableComponent>().Select(x =>
            {
                // An entity whose claimable has no identifier is still listed, with an empty name,
                // so it can only appear in the catalogue and never match.
                var name = x.GetComponent<IClaimableComponent>().Identifier ??
                           string.Empty;
                return new ClaimEntry {Identifier = name, Id = x.Id};
            }).ToList();
        }
    }
}
