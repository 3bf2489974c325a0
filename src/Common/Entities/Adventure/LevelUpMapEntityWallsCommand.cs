/*
 * Raises a map entity's walls level by one. The validator checks, in order: turn, free-wall
 * permission, walls component, claim state, town restriction, the component's block flag, AI
 * difficulty, level cap and building requirements. The builder then queues the level change,
 * followed by commands that clear the walled area, place the wall entities and withdraw the cost.
 * The executor applies the new level and records the purchase. The three static helpers add the
 * gate offsets from Constants.Walls to the entity position and return square grids of points: the
 * wall ring, the whole walled square, or the square inside the ring.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
  public class LevelUpMapEntityWallsCommand : ICommandContainer
  {
    /// <summary>
    /// Failure codes passed to Fail by the validator, each one naming a single rejected check
    /// below.
    /// </summary>
    public const byte WrongTeam = 11;
    public const byte AlreadyAtMaxLevel = 12;
    public const byte MissingResearch = 13;
    public const byte CantAfford = 14;
    public const byte MissingBuilding = 15;
    public const byte MissingWallsComponent = 16;
    public const byte OnlyServerCanGiveFreeWalls = 17;
    public const byte PreventWallConstruction = 18;
    public const byte AiDifficultyPreventWallConstruction = 19;
    public const byte InvalidClaimState = 20;

    /// <summary>
    /// Returns only the border ring of the rectangle spanned by the gate offsets, row by row from
    /// south to north. If the bounds came out as x 8..12 and y 8..12, this is the 16 outer points
    /// of a 5 by 5 square. Since x never leaves westX..eastX, the &lt;= and &gt;= tests match only
    /// the two edge columns.
    /// </summary>
    public static List<Vector2Int> AllPointsCoveredByWallWithGates(IMapEntity mapEntity)
    {
      var result = new List<Vector2Int>();
      var westX = mapEntity.Position.x + Constants.Walls.WestGateRelativePos.x;
      var eastX = mapEntity.Position.x + Constants.Walls.EastGateRelativePos.x;
      var southY = mapEntity.Position.y + Constants.Walls.SouthGateRelativePos.y;
      var northY = mapEntity.Position.y + Constants.Walls.NorthGateRelativePos.y;

      for (var y = southY; y <= northY; y++)
      for (var x = westX; x <= eastX; x++)
        if (y == southY || y == northY || x <= westX || x >= eastX)
          result.Add(new Vector2Int(x, y));
      return result;
    }

    /// <summary>
    /// Covers the same rectangle as the ring helper but returns every point in it, edges included,
    /// so 25 points for the 5 by 5 example.
    /// </summary>
    public static List<Vector2Int> AllPointsCoveredByTownWithWalls(IMapEntity mapEntity)
    {
      var result = new List<Vector2Int>();
      var westX = mapEntity.Position.x + Constants.Walls.WestGateRelativePos.x;
      var eastX = mapEntity.Position.x + Constants.Walls.EastGateRelativePos.x;
      var southY = mapEntity.Position.y + Constants.Walls.SouthGateRelativePos.y;
      var northY = mapEntity.Position.y + Constants.Walls.NorthGateRelativePos.y;

      for (var y = southY; y <= northY; y++)
      for (var x = westX; x <= eastX; x++)
        result.Add(new Vector2Int(x, y));
      return result;
    }

    /// <summary>
    /// Moves each side in by one so only the interior is returned, 9 points for the 5 by 5 example.
    /// If the offsets span fewer than three columns or rows, the loops run zero times and the list
    /// is empty.
    /// </summary>
    public static List<Vector2Int> AllPointsWithinTownWithWalls(IMapEntity mapEntity)
    {
      var result = new List<Vector2Int>();
      var westX = mapEntity.Position.x + Constants.Walls.WestGateRelativePos.x + 1;
      var eastX = mapEntity.Position.x + Constants.Walls.EastGateRelativePos.x - 1;
      var southY = mapEntity.Position.y + Constants.Walls.SouthGateRelativePos.y + 1;
      var northY = mapEntity.Position.y + Constants.Walls.NorthGateRelativePos.y - 1;

      for (var y = southY; y <= northY; y++)
      for (var x = westX; x <= eastX; x++)
        result.Add(new Vector2Int(x, y));
      return result;
    }

    public class Request : ICommandRequest
    {
      public int MapEntityId;
      /// <summary>
      /// The validator accepts true only on server-created requests and then checks requirements
      /// against a zeroed cost; the builder then skips withdrawing resources.
      /// </summary>
      public bool NoCost;

      public Request(int mapEntityId, bool noCost = false)
      {
        MapEntityId = mapEntityId;
        NoCost = noCost;
      }
    }

    public class RequestValidator : AbstractCommandRequestValidator<Request>
    {
      [Inject] private ICommonAdventureFacade _adventureFacade;
      [Inject] private IBuildingRequirementValidator _requirementValidator;
      [Inject] private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;

      protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
      {
        // A team id of -1 skips the current-turn check, and server-created requests skip it for
        // any team.
        var teamId = _adventureFacade.MapEntities.GetOwningTeamId(request.MapEntityId);
        if (!info.isServerCreatedRequest && teamId != -1 && !_adventureFacade.Teams.IsInCurrentTurn(teamId))
          return Fail(WrongTeam);
        if (request.NoCost && !info.isServerCreatedRequest)
          return Fail(OnlyServerCanGiveFreeWalls);

        var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
        if (!mapEntity.TryGetComponent<IWallsComponent>(out var wallsComponent))
          return Fail(MissingWallsComponent);

        // Entities without a claimable component pass this check; those with one must be in the
        // Claimed state.
        if (mapEntity.TryGetComponent<IClaimableComponent>(out var claimableComponent))
          if (claimableComponent.Status != MapEntityClaimState.Claimed)
            return Fail(InvalidClaimState);

        // A town restriction on building walls fails with no specific code.
        if (_adventureFacade.MapEntities.TryGetTownRestrictionsComponent(request.MapEntityId, out var townRestrictionsComponent))
          if (townRestrictionsComponent.GetRestriction(TownRestrictions.RestrictBuildingWalls))
            return Fail();

        if (wallsComponent.PreventWallConstruction)
          return Fail(PreventWallConstruction);
        if (!_aiAdventureDifficultySettings.CanBuildWalls(teamId))
          return Fail(AiDifficultyPreventWallConstruction);

        // The cap is checked before GetDefinition is called, so definitions are only requested for
        // levels up to MaxLevel.
        var nextLevel = wallsComponent.Level + 1;
        if (nextLevel > wallsComponent.MaxLevel)
          return Fail(AlreadyAtMaxLevel);

        var upgradeDefinition = wallsComponent.GetDefinition(nextLevel);
        // For free walls the fetched definition's cost is multiplied by zero before the
        // requirement check below.
        if (request.NoCost)
          upgradeDefinition.Requirements.Cost.Multiply(0);

        var validationResponse = _requirementValidator.Validate(mapEntity.Id, upgradeDefinition.Requirements, teamId);
        switch (validationResponse)
        {
          case BuildingRequirementProviderResponse.CantAfford:
            return Fail(CantAfford);
          case BuildingRequirementProviderResponse.MissingResearch:
            return Fail(MissingResearch);
          case BuildingRequirementProviderResponse.MissingBuilding:
            return Fail(MissingBuilding);
          case BuildingRequirementProviderResponse.Success:
            return Succeed();

          default:
            // Any response value without a case here throws instead of passing or failing.
            throw new NotImplementedException("Missing implementation for " + validationResponse);
        }
      }
    }

    public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
    {
      [Inject] private IServerAdventureFacade _adventureFacade;

      protected override void Build(Request request, int clientID)
      {
        var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
        var wallsComponent = mapEntity.GetComponent<IWallsComponent>();
        // Computed from the level as it stands before the Response below is executed; that
        // Response is what raises it.
        var nextLevel = (byte) (wallsComponent.Level + 1);
        var teamId = _adventureFacade.MapEntities.GetOwningTeamId(request.MapEntityId);

        // Added first, ahead of the clearing, wall creation and payment commands added after it.
        Add(new Response(teamId, request.MapEntityId, nextLevel), Fennelia.Networking.Commands.ResponseProcessType.MASTER_FIRST);

        // Holds the whole walled square, ring included, so commanders are moved off every point
        // the walls will cover as well as the interior.
        var allPointsWithinTown = LevelUpMapEntityWallsCommand.AllPointsCoveredByTownWithWalls(mapEntity);
        Add(new MoveCommandersFromPointsCommand.Request(teamId, allPointsWithinTown, mapEntity.Position, true));
        foreach (var point in allPointsWithinTown)
        {
          var commander = _adventureFacade.Commanders.GetAtPoint(teamId, point);
          // A commander found at the point is killed and removed only if it is empty and its
          // Position equals the point.
          if (commander != null && commander.GetIsEmpty() && commander.Position == point)
          {
            Add(new KillCommanderCommand.Request(commander.Id));
            Add(new RemoveCommanderCommand.Request(commander.Id, true, true));
          }
        }

        // Any map entity on a ring point is destroyed before the wall entities are created;
        // interior points are not touched here.
        var allPointsIgnore = LevelUpMapEntityWallsCommand.AllPointsCoveredByWallWithGates(mapEntity);
        foreach (var point in allPointsIgnore)
        {
          var entityInPoint = _adventureFacade.MapEntities.GetAt(teamId, point);
          if (entityInPoint != null)
            Add(new DestroyMapEntityCommand.Request(entityInPoint.Id, DestroyReason.None));
        }

        // The walls component supplies each piece's blueprint, position, parent, owner, starting
        // level and terrain flag; -1 fills the one argument the definition does not provide.
        foreach (var wallEntityDefinition in wallsComponent.GetWallEntities())
          Add(new CreateAdventureMapEntityCommand.Request(
            wallEntityDefinition.BlueprintId,
            wallEntityDefinition.Position,
            wallEntityDefinition.ParentEntityId,
            wallEntityDefinition.OwningTeamId,
            -1,
            wallEntityDefinition.StartingLevel
          ){ RequireWalkableTerrain = wallEntityDefinition.RequireWalkableTerrain });

        // The cost is read again from the definition for nextLevel and withdrawn one resource
        // entry at a time; free upgrades withdraw nothing.
        if (!request.NoCost)
        {
          var upgradeDefinition = wallsComponent.GetDefinition(nextLevel);
          foreach (var costEntry in upgradeDefinition.Requirements.Cost.CostEntries)
            Add(new WithdrawResourceCommand.Request(teamId, costEntry.Type, costEntry.Amount, WithdrawResourceCommand.ExpenseType.UpgradeBuilding));
        }
      }
    }

    /// <summary>
    /// Carries the new level as a byte, matching the cast in the builder.
    /// </summary>
    public class Response : ICommandResponse
    {
      public int TeamId;
      public int MapEntityId;
      public byte NewLevel;

      public Response(int teamId, int mapEntityId, byte newLevel)
      {
        TeamId = teamId;
        MapEntityId = mapEntityId;
        NewLevel = newLevel;
      }
    }

    public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
    {
      [Inject] private ICommonAdventureFacade _facade;

      protected override void Execute(Response response, ExecutorInfo info)
      {
        var team = _facade.Teams.Get(response.TeamId);
        // The null-conditional skips the statistics when no team is found for the id; the wall
        // level is still set below.
        team?.Statistics.GetRoundData(_facade.Teams.CurrentRound).WallPurchases.Add(response.NewLevel);

        var mapEntity = _facade.MapEntities.Get(response.MapEntityId);
        // Sets the level from the response instead of incrementing it, so the result matches what
        // the builder computed.
        mapEntity.GetComponent<IWallsComponent>().SetLevel(response.NewLevel);
      }
    }
  }
}
