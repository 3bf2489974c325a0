using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
  /// <summary>
  /// Takes the troops lost while defending a town and removes them from each child garrison,
  /// pillaging a garrison when all of it was lost.
  /// </summary>
  public class RegisterGarrisonCasualtiesCommand : ICommandContainer
  {
    public class Request : ICommandRequest
    {
      public int OpponentCommanderId;
      public int MapEntityId;
      public List<TroopReference> TotalCasualties;

      public Request(int opponentCommanderId, int mapEntityId, List<TroopReference> totalCasualties)
      {
        OpponentCommanderId = opponentCommanderId;
        MapEntityId = mapEntityId;
        TotalCasualties = totalCasualties;
      }
    }

    public class RequestValidator : AbstractCommandRequestValidator<Request>
    {
      protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
      {
        // Only the server may send casualties.
        return info.isServerCreatedRequest ? Succeed() : Fail();
      }
    }

    public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
    {
      [Inject] private ICommonAdventureFacade _adventureFacade;
      [Inject] private IFactionLookup _factionLookup;

      protected override void Build(Request request, int clientID)
      {
        // Child entities with no garrison component are skipped.
        var garrisonComponents = _adventureFacade.MapEntities.GetChildEntities(request.MapEntityId)
          .Where(x => x.HasComponent<IGarrisonComponent>());

        // This is the owning faction of the map entity whose garrisons are checked, and it decides
        // which ballista unit is looked for.
        var attackingFactionIndex = _adventureFacade.MapEntities.GetOwningFactionId(request.MapEntityId);
        var ballistaUnit = _factionLookup.GetBallistaTroopForFaction(attackingFactionIndex);

        // A copy, so sizes taken by one garrison are not counted again for the next, and the
        // request list is left unchanged.
        var casualtiesLeft = request.TotalCasualties.ToList();
        foreach (var garrisonEntity in garrisonComponents)
        {
          var garrisonComponent = garrisonEntity.GetComponent<IGarrisonComponent>();
          var garrison = garrisonComponent.GetCurrentGarrison();
          var ballistasProvided = garrisonComponent.GetBallistasProvided();
          var casualtiesToSendInResponse = new List<TroopReference>();

          // This value is whether the defender lost their whole garrison
          var garrisonLost = garrison.Any() || ballistasProvided > 0;

          // First handle ballistas, if any are provided
          if (ballistasProvided > 0)
          {
            var (casualty, casualtyIndex) = FindTroopInCasualties(casualtiesLeft, ballistaUnit);
            if (casualtyIndex != -1)
            {
              // Takes the smaller of casualties and ballistas provided. With 3 ballistas and 5
              // lost, 3 are taken and 2 left for other garrisons.
              var ballistasLost = casualty.Size >= ballistasProvided ? ballistasProvided : casualty.Size;
              // TroopReference is written back to the list after the change, as the next line
              // does.
              casualty.Size -= ballistasLost;
              casualtiesLeft[casualtyIndex] = casualty;
              
              // This troop type was in garrison, but no longer is listed in casualties and so wasn't (fully) lost
              if (ballistasLost != ballistasProvided)
                garrisonLost = false;
            }
            else
            {
              garrisonLost = false;
            }
          }
          
          // We now take the reference values from the garrison, expecting the commander had the same garrison
          foreach (var troopRef in garrison)
          {
            // We now find the matching troop in the casualties
            var (casualty, casualtyIndex) = FindTroopInCasualties(casualtiesLeft, troopRef);
            // A troop type missing from the casualties was not lost, so neither was the garrison.
            if (casualtyIndex != -1)
            {
              // No standing troops should die beyond the garrison ordained amount
              var troopsLost = casualty.Size >= troopRef.Size ? troopRef.Size : casualty.Size;
              casualty.Size -= troopsLost;
              casualtiesLeft[casualtyIndex] = casualty;

              // This troop type was in garrison, but no longer is listed in casualties and so wasn't (fully) lost
              if (troopsLost != troopRef.Size)
                garrisonLost = false;
              
              // We add the loss from the garrison and casualties
              if (troopsLost > 0)
                casualtiesToSendInResponse.Add(new TroopReference(troopRef, troopsLost));
            }
            else
            {
              garrisonLost = false;
            }
          }
          
          // If we lost some troops in the garrison, we need to reduce the structure of the garrison entity
          if (casualtiesToSendInResponse.Count > 0)
          {
            Add(new Response(garrisonEntity.Id, casualtiesToSendInResponse), Fennelia.Networking.Commands.ResponseProcessType.MASTER_FIRST);
          }

          // This indicates that we destroyed an entire garrison, and so should pillage
          if (garrisonLost)
          {
            Add(new PillageBuildingCommand.Request(request.OpponentCommanderId, garrisonEntity.Id, false));
          }
        }
      }

      /// <summary>
      /// Matches on faction, unit and upgrade type, not size. Returns index -1 when no entry
      /// matches.
      /// </summary>
      private (TroopReference, int) FindTroopInCasualties(List<TroopReference> casualtiesLeft, TroopReference troop)
      {
        var casualty = new TroopReference();
        var index = -1;
        
        for (var i = 0; i < casualtiesLeft.Count; i++)
        {
          casualty = casualtiesLeft[i];
          if (casualty.FactionIndex == troop.FactionIndex
              && casualty.UnitIndex == troop.UnitIndex
              && casualty.UpgradeType == troop.UpgradeType)
          {
            index = i;
            break;
          }
        }
        
        return (casualty, index);
      }
    }

    public class Response : ICommandResponse
    {
      /// <summary>
      /// Id of the garrison child entity, not of the town.
      /// </summary>
      public int EntityId;
      public List<TroopReference> Casualties;

      public Response(int entityId, List<TroopReference> casualties)
      {
        EntityId = entityId;
        Casualties = casualties;
      }
    }

    public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
    {
      [Inject] private ICommonAdventureFacade _adventureFacade;

      protected override void Execute(Response response, ExecutorInfo info)
      {
        var garrisonEntity = _adventureFacade.MapEntities.Get(response.EntityId);
        var garrison = garrisonEntity.GetComponent<IGarrisonComponent>();
        garrison.RemoveKilledTroops(response.Casualties);
      }
    }
  }
}
