/*
 * Lets a team sell a building on the adventure map and get resources back for it. A request names
 * the map entity, the fraction of the building's value to refund, and the destroy reason. The
 * validator rejects the request if the entity is missing, is not a building, or sits in a town
 * that restricts selling. For requests not created by the server, it also checks the owning team's
 * turn, its client membership and the fraction. The response builder queues a destroy command for
 * the entity, then one resource grant per entry of the building's sell value.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Newtonsoft.Json;
using UnityEngine;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Adventure;
using Zenject;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    ///<summary>
    ///Allows a team to sell a building
    ///</summary>
    public class SellBuildingCommand:ICommandContainer
    {
        public class Request:ICommandRequest
        {
            public  int MapEntityId;
            /// <summary>
            /// Fraction of the building's value refunded; it defaults to 0.5.
            /// </summary>
            public  float SellValuePercentage;
            public  DestroyReason Reason;

            public Request(int mapEntityId, float sellValuePercentage = 0.5f, DestroyReason reason = DestroyReason.Sell)
            {
                MapEntityId = mapEntityId;
                SellValuePercentage = sellValuePercentage;
                Reason = reason;
            }
        }

        public class RequestValidator:AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate (Request request, int clientID, ValidationInfo info)
            {
                IMapEntity entity = _adventureFacade.MapEntities.Get (request.MapEntityId);
                
                if (entity == null)
                    return Fail ();
                
                if (entity.HasComponent<IIsBuildingComponent>() == false)
                    return Fail ();

                int teamId = _adventureFacade.MapEntities.GetOwningTeamId (request.MapEntityId);

                // This check comes before the client-only branch, so the town restriction also
                // blocks server-created requests.
                if (_adventureFacade.MapEntities.TryGetTownRestrictionsComponent (request.MapEntityId, out ITownRestrictions restrictions) &&
                    restrictions.GetRestriction (TownRestrictions.RestrictSellingBuildings))
                {
                    return Fail ();
                }

                // Server-created requests skip the turn, membership and fraction checks, so they
                // may pass any fraction.
                if (info.isServerCreatedRequest == false)
                {
                    if (_adventureFacade.Teams.IsNotInCurrentTurn (teamId) || !_adventureFacade.Teams.GetContainsClient (teamId, clientID))
                        return Fail ();

                    // A client cannot choose its own fraction. Anything more than 0.001 away from
                    // 0.5 fails, so 0.6 is rejected, while the tolerance absorbs float rounding.
                    if (Mathf.Abs(request.SellValuePercentage - 0.5f) > 0.001f)
                        return Fail ();
                }
                
                return Succeed ();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Build (Request request, int clientID)
            {
                // There are no null checks here. This relies on the validator having confirmed
                // that the entity exists and has a building component.
                Cost buildingValue = _adventureFacade.MapEntities.Get (request.MapEntityId)
                    .GetComponent<IIsBuildingComponent>()
                    .GetSellValue(request.SellValuePercentage);

                Add (new DestroyMapEntityCommand.Request (request.MapEntityId, request.Reason));
                                
                for (int i = 0; i < buildingValue.CostEntries.Count; i++)
                {
                    Cost.CostEntry costEntry = buildingValue.CostEntries[i];
                    // Each cost entry becomes its own resource grant to the owning team, tagged as
                    // a sale. A sell value with two entries queues two grants.
                    Add(new AddResourceCommand.Request (_adventureFacade.MapEntities.GetOwningTeamId (request.MapEntityId), costEntry.Type, costEntry.Amount, ResourceOrigin.Sales));
                }
            }
        }
    }
}
