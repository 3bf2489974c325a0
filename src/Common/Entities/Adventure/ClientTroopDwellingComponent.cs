/*
 * Client-side troop dwelling behaviour. When a commander visits, it picks one of three paths from
 * the pillage state and whether the commander is friendly, and then always hands over to the base
 * interaction. It also builds the name-only details shown after a visit and the details shown
 * before one.
 */
using System;
using SongsOfConquest.Common.Details;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class ClientTroopDwellingComponent : 
        CommonTroopDwellingComponent, IClientMapEntityComponent
    {
        // PUBLIC
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            // A pillaged dwelling only sends an interaction result, even to a friendly commander,
            // because the friendly check runs only for intact dwellings.
            if (OverridableData.IsPillaged)
            {
                SendInteractionResult(interactorId, interactionPoint);
            }
            else if (IsCommanderFriendly(interactorId))
            {
                // This is the single-argument Interact overload, used only for friendly commanders
                // at an intact dwelling.
                Interact(interactorId);
            }
            else
            {
                SendInteractionResult(interactorId, interactionPoint);
            }
            // This runs after whichever branch was taken, so base handling applies in all three
            // cases.
            base.Interact(interactorId, interactionPoint);
        }
        
        public override IDetails GetDidVisitDetails(int interactorId) =>
            new MapEntityDidVisitDetails
            {
                NameKey = Entity.NameKey
            };
        public override IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload)
        {
            Debug.Log("Dwell");
            return new MapEntityPreVisitDetails
            {
                NameKey = Entity.NameKey,
                Hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower,
                IsGuarded = payload.IsGuarded,
                IsPillaged = OverridableData.IsPillaged,
                ShowInteraction = payload.ShowInteraction,
                InteractionType = AdventureInteractionType.Visit
            };
        }
    }
}
