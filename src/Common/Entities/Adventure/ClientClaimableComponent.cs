/*
 * Client-side claimable component. It reports interactions to the client and limits selection to
 * the owning team. It also builds visit details only for entities that carry bacterias.
 */
using JetBrains.Annotations;
using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [UsedImplicitly]
    public class ClientClaimableComponent : CommonClaimableComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            var com = AdventureFacade.Commanders.Get(interactorId);
            // The comparison is an exact team match, so only a commander from a different team
            // sends the interaction result. The base interaction always runs afterwards.
            if (com.TeamId != OverridableData.ClaimedTeamId)
            {
                SendInteractionResult(interactorId, interactionPoint);
            }
            base.Interact(interactorId, interactionPoint);
        }

        public override MapEntityValidationResult CanSelect(int teamId)
        {
            // Only the team that currently holds the claim gets Proceed. Every other team,
            // including a team with no claim (-1), is cancelled.
            return new MapEntityValidationResult()
            {
                Result = teamId == OverridableData.ClaimedTeamId
                    ? MapEntityValidationResult.ResultType.Proceed
                    : MapEntityValidationResult.ResultType.Cancel,
                ComponentType = GetType(),
            };
        }

        public override IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload)
        {
            // With no bacterias on the entity, no pre-visit details are returned (null), so
            // callers must handle a missing details object.
            if (Entity.Bacterias.Count <= 0)
            {
                return null;
            }
            return new MapEntityPreVisitDetails()
            {
                NameKey = Entity.NameKey,
                Hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower,
                IsGuarded = payload.IsGuarded,
                ShowInteraction = payload.ShowInteraction,
                InteractionType = AdventureInteractionType.Claim,
            };
        }

        public override IDetails GetDidVisitDetails(int interactorId)
        {
            // Uses the same bacterias check as the pre-visit details, so both detail kinds appear
            // or vanish together.
            if (Entity.Bacterias.Count <= 0)
            {
                return null;
            }
            return new MapEntityDidVisitDetails
            {
                NameKey = Entity.NameKey,
            };
        }
    }
}
