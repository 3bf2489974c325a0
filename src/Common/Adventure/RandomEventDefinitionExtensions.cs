/*
 * Decides whether a random event may fire for a team and picks which team or commander should
 * receive it. DoesMeetRequirements first rules out one-off events the team has already had, then
 * resolves the recipient through GetRecipient and runs each requirement against that recipient.
 * GetRecipient reads the team's commanders, artifacts and troops from the facade and selects one
 * owner according to the event's recipient kind. Both methods only read state through the facade.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Adventure
{
    public static class RandomEventDefinitionExtensions
    {
        /// <summary>
        /// Returns true only when the event may still happen for this team and its requirements
        /// pass under the event's AND or OR evaluation.
        /// </summary>
        public static bool DoesMeetRequirements(this IRandomEventDefinition eventDefinition, ICommonAdventureFacade facade, int teamId)
        {
            // A reference built from the definition's unique name is the key the team's statistics
            // use to record past events.
            RandomEventReference eventReference = new RandomEventReference() { UniqueName = eventDefinition.UniqueName };
            if (!eventDefinition.IsReoccuring && facade.Teams.Get(teamId).Statistics.DidRandomEventOccur(eventReference))
                return false;

            // An empty requirement list passes without resolving a recipient, so GetRecipient (and
            // its exception for unsupported recipient kinds) is never reached here.
            if (eventDefinition.Requirements.Count == 0)
                return true;

            IBacteriaOwner recipient = eventDefinition.GetRecipient(facade, teamId);

            // No matching commander, for example a team with no commanders, fails the event,
            // because the requirements have nothing to be checked against.
            if (recipient == null)
                return false;

            // Holds the result of the most recent requirement; the loop's early exits make that
            // result the answer.
            bool meetsRequirement = false;
            foreach (RandomEventRequirement requirement in eventDefinition.Requirements)
            {
                meetsRequirement = requirement.CheckRequirement(facade, teamId, recipient);

                if (!meetsRequirement)
                {
                    // AND stops at the first failure. With results true, false, true the loop ends
                    // at the second requirement and returns false.
                    if (eventDefinition.RequirementEvaluationType == RandomEventRequirementEvaluationType.AND)
                        break;
                }
                else
                {
                    // OR stops at the first success. With results false, true the loop ends at the
                    // second requirement and returns true.
                    if (eventDefinition.RequirementEvaluationType == RandomEventRequirementEvaluationType.OR)
                        break;
                }
            }

            return meetsRequirement;
        }

        /// <summary>
        /// Returns the team itself for the Team kind and otherwise one of its commanders, or null
        /// when no commander qualifies; unknown kinds throw.
        /// </summary>
        public static IBacteriaOwner GetRecipient(this IRandomEventDefinition eventDefinition, ICommonAdventureFacade facade, int teamId)
        {
            // Every commander-based case picks from this array, so an empty array makes each of
            // those cases return null.
            ICommanderState[] teamCommanders = facade.Commanders.GetForTeam(teamId, false, false);

            switch (eventDefinition.EventRecipient)
            {
                case RandomEventRecipient.CommanderWithMostArmyValue:
                    // OrderBy and OrderByDescending are stable sorts, so ties go to whichever
                    // commander comes first in the array.
                    return teamCommanders.OrderByDescending(commander => facade.Commanders.GetArmyValue(commander.Id)).FirstOrDefault();
                case RandomEventRecipient.CommanderWithLeastArmyValue:
                    return teamCommanders.OrderBy(commander => facade.Commanders.GetArmyValue(commander.Id)).FirstOrDefault();
                case RandomEventRecipient.Team:
                    // The only case that does not depend on the commander list, so it returns the
                    // team even when it has no commanders.
                    return facade.Teams.Get(teamId);
                case RandomEventRecipient.CommanderWithLowestLevel:
                    return teamCommanders.OrderBy(commander => commander.Level).FirstOrDefault();
                case RandomEventRecipient.CommanderWithHighestLevel:
                    return teamCommanders.OrderByDescending(commander => commander.Level).FirstOrDefault();
                case RandomEventRecipient.CommanderWithLowestExperienceAmount:
                    return teamCommanders.OrderBy(commander => commander.Stats.Experience).FirstOrDefault();
                case RandomEventRecipient.CommanderWithHighestExperienceAmount:
                    return teamCommanders.OrderByDescending(commander => commander.Stats.Experience).FirstOrDefault();
                case RandomEventRecipient.CommanderWithMostOwnedArtifacts:
                    return teamCommanders.OrderByDescending(commander => facade.Artifacts.GetForOwner(commander.Id).Length).FirstOrDefault();
                case RandomEventRecipient.CommanderWithLeastOwnedArtifacts:
                    return teamCommanders.OrderBy(commander => facade.Artifacts.GetForOwner(commander.Id).Length).FirstOrDefault();
                case RandomEventRecipient.CommanderWithMostEquippedArtifacts:
                    return teamCommanders.OrderByDescending(commander => facade.Artifacts.GetForOwner(commander.Id).Count(x => x.IsEquipped)).FirstOrDefault();
                case RandomEventRecipient.CommanderWithLeastEquippedArtifacts:
                    return teamCommanders.OrderBy(commander => facade.Artifacts.GetForOwner(commander.Id).Count(x => x.IsEquipped)).FirstOrDefault();
                case RandomEventRecipient.CommanderWithSpecificOwnedArtifact:
                    // The specific-artifact cases return the first commander in array order that
                    // holds a matching artifact, not a ranked choice.
                    return teamCommanders.FirstOrDefault(commander => facade.Artifacts.GetForOwner(commander.Id).Any(x => x.Type == eventDefinition.RecipientArtifactType));
                case RandomEventRecipient.CommanderWithSpecificEquippedArtifact:
                    return teamCommanders.FirstOrDefault(commander => facade.Artifacts.GetForOwner(commander.Id).Any(x => x.IsEquipped && x.Type == eventDefinition.RecipientArtifactType));
                case RandomEventRecipient.CommanderWithSpecificTroop:
                    return teamCommanders.Where(commander => facade.Troops.GetForCommander(commander.Id).Any(
                        troop => troop.Reference.FactionIndex == eventDefinition.RecipientFactionIndex &&
                        troop.Reference.UnitIndex == eventDefinition.RecipientUnitIndex &&
                        troop.Reference.UpgradeType == eventDefinition.RecipientTroopUpgradeType
                        )).FirstOrDefault();
                case RandomEventRecipient.CommanderWithSpecificTroopOfAtLeastSize:
                    // Adds up the sizes of every stack whose faction, unit and upgrade all match.
                    // Stacks of 10 and 15 total 25, which meets a RecipientValue of 20 even though
                    // neither stack does alone.
                    return teamCommanders.Where(commander => facade.Troops.GetForCommander(commander.Id).Where(
                        troop => troop.Reference.FactionIndex == eventDefinition.RecipientFactionIndex &&
                        troop.Reference.UnitIndex == eventDefinition.RecipientUnitIndex &&
                        troop.Reference.UpgradeType == eventDefinition.RecipientTroopUpgradeType).Sum(x => x.Stats.Size) >= eventDefinition.RecipientValue).FirstOrDefault();
                case RandomEventRecipient.CommanderClosestToLevel:
                    // Ranks commanders by their absolute distance from RecipientValue. With levels
                    // 3 and 7 and a value of 6 the distances are 3 and 1, so the level 7 commander
                    // is picked.
                    return teamCommanders.OrderBy(commander => Mathf.Abs(commander.Level - eventDefinition.RecipientValue)).FirstOrDefault();
                case RandomEventRecipient.CommanderClosestToArmyValue:
                    return teamCommanders.OrderBy(commander => Mathf.Abs(facade.Commanders.GetArmyValue(commander.Id) - eventDefinition.RecipientValue)).FirstOrDefault();
                case RandomEventRecipient.CommanderClosestToExperience:
                    return teamCommanders.OrderBy(commander => Mathf.Abs(commander.Stats.Experience - eventDefinition.RecipientValue)).FirstOrDefault();
                case RandomEventRecipient.CommanderClosestToTotalTroopSize:
                    return teamCommanders.OrderBy(commander => Mathf.Abs(facade.Troops.GetForCommander(commander.Id).Sum(x => x.Stats.Size) - eventDefinition.RecipientValue)).FirstOrDefault();
                default:
                    // Reached for any recipient kind without a case above; this propagates out of
                    // DoesMeetRequirements when the event has requirements.
                    throw new InvalidOperationException($"RecipientType: {eventDefinition.EventRecipient} is not yet supported!");
            }
        }
    }
}
