/*
 * Turns a town's walls into a two-state level and into the child entities that make up the walls.
 * The level is stored as the boolean LevelToggle in the overridable data, and Upgrades holds the
 * definitions for levels above 1. SetLevel updates the toggle and raises OnLevelSet with the old
 * and new level. GetWallEntities resolves the owning faction, looks up the gate and garrison
 * buildings in the injected convert-town table, and returns five placement definitions around the
 * entity's position. On the server, Initialize replays the level event when the toggle is already
 * set.
 */
namespace SongsOfConquest.Common.Entities {
  using System;
  using System.Collections.Generic;
  using UnityEngine;
  using Adventure;
  using SongsOfConquest.Common.Adventure;
  using Fennelia.Networking;
  using Zenject;

  public interface IWallsComponent : IMapEntityComponent {
    int Level { get; }
    int MaxLevel { get; }
    bool PreventWallConstruction { get; set; }

    MapEntityLevelDefinition GetDefinition(int level);
    void SetLevel(int newLevel);

    Action<int, int> OnLevelSet { get; set; }

    void Initialize();

    IEnumerable<CommonWallsComponent.WallEntityDefinition> GetWallEntities();
  }

  public abstract class CommonWallsComponent : AbstractAdventureMapEntityComponent<WallsComponentOverridableData, EmptyMapEntityComponentStaticData, IWallsComponent>, IWallsComponent {
    /// <summary>
    /// Injected by Zenject; GetWallEntities needs it to map a faction to gate and garrison
    /// blueprint ids.
    /// </summary>
    [Inject] private IConvertTownTable _convertTownTable;

    public struct WallEntityDefinition {
      public Vector2Int Position;
      public ushort BlueprintId;
      public int OwningTeamId;
      public bool RequireWalkableTerrain;
      public int StartingLevel;
      public int ParentEntityId;
    }
    
    public Action<int, int> OnLevelSet { get; set; }
    
    /// <summary>
    /// Only two values are possible: 1 when walls are prevented or the toggle is off, and 2
    /// otherwise.
    /// </summary>
    public int Level => OverridableData.PreventWallsConstruction ? 1 : OverridableData.LevelToggle ? 2 : 1;

    /// <summary>
    /// With three upgrades this gives 4; it is 0 when construction is prevented.
    /// </summary>
    public int MaxLevel => OverridableData.PreventWallsConstruction ? 0 : OverridableData.Upgrades.Length + 1;

    public bool PreventWallConstruction {
      get => OverridableData.PreventWallsConstruction;
      set => OverridableData.PreventWallsConstruction = value;
    }

    /// <summary>
    /// Level 1 is an empty definition, and level n maps to Upgrades[n - 2], so level 2 reads
    /// Upgrades[0].
    /// </summary>
    public MapEntityLevelDefinition GetDefinition(int level) =>
      level == 1 ? new MapEntityLevelDefinition() : OverridableData.Upgrades[level - 2];

    public void SetLevel(int newLevel) {
      // The previous level is read from the toggle before it is overwritten and ignores
      // PreventWallsConstruction. Any newLevel above 1 sets the toggle, and the event fires even
      // when the level does not change.
      int previousLevel = OverridableData.LevelToggle ? 2 : 1;
      OverridableData.LevelToggle = newLevel > 1;
      OnLevelSet?.Invoke(previousLevel, newLevel);
    }

    public IEnumerable<WallEntityDefinition> GetWallEntities() {
      List<WallEntityDefinition> definitions = new List<WallEntityDefinition>();

      int factionType = AdventureFacade.MapEntities.GetOwningFactionId(Entity.Id);

      // Temporary fix pertaining to AI walls construction without a faction.
      // This was an issue with the refactorization of tavern ids being changed with multiple taverns.
      // A tavern was considered to belong to two factions due to using tavern * playerCount.
      if (factionType == (int)FactionTypes.Multi || !((FactionTypes)factionType).IsSpecificFaction()) {
        // Multi or non-specific faction ids are replaced with the faction component's index when
        // that component exists, and otherwise with Arleon, before the table lookups below.
        var factionComponent = Entity.GetComponent<IFactionComponent>();
        if (factionComponent != null) {
          Debug.LogWarning($"Wrong faction for name {Entity.NameKey} == {(FactionTypes) factionType}. Setting to {factionComponent.Faction.GetAsType()} from the faction component.");
          factionType = factionComponent.Faction.FactionIndex;
        } else {
          Debug.LogError($"Could not find faction for {Entity.NameKey}. Reverting to Arleon for walls and garrison.");
          factionType = (int)FactionTypes.Arleon;
        }
      }

      var wall = _convertTownTable.GetBuilding(factionType, ConvertTownBuildingType.TownWallGate);
      var garrison = _convertTownTable.GetBuilding(factionType, ConvertTownBuildingType.TownWallGarrison);
      // Holds the owning team id, which is written to every definition's OwningTeamId.
      var factionId = AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id);

      // Build Walls
      definitions.Add(new WallEntityDefinition {
        BlueprintId = (ushort)wall, Position = Entity.Position + Constants.Walls.NorthGateRelativePos,
        ParentEntityId = Entity.Id, OwningTeamId = factionId, RequireWalkableTerrain = true,
        StartingLevel = -1
      });
      definitions.Add(new WallEntityDefinition {
        BlueprintId = (ushort)wall, Position = Entity.Position + Constants.Walls.EastGateRelativePos,
        ParentEntityId = Entity.Id, OwningTeamId = factionId, RequireWalkableTerrain = true,
        StartingLevel = -1
      });
      definitions.Add(new WallEntityDefinition {
        BlueprintId = (ushort)wall, Position = Entity.Position + Constants.Walls.SouthGateRelativePos,
        ParentEntityId = Entity.Id, OwningTeamId = factionId, RequireWalkableTerrain = true,
        StartingLevel = -1
      });
      definitions.Add(new WallEntityDefinition {
        BlueprintId = (ushort)wall, Position = Entity.Position + Constants.Walls.WestGateRelativePos,
        ParentEntityId = Entity.Id, OwningTeamId = factionId, RequireWalkableTerrain = true,
        StartingLevel = -1
      });
      // The four gates need walkable terrain and start at level -1; the garrison does not need
      // walkable terrain and starts at level 2.
      definitions.Add(new WallEntityDefinition {
        BlueprintId = (ushort)garrison, Position = Entity.Position + Constants.Walls.GarrisonRelativePos,
        ParentEntityId = Entity.Id, OwningTeamId = factionId, RequireWalkableTerrain = false,
        StartingLevel = 2
      });
      return definitions;
    }
  }

  public class ClientWallsComponent : CommonWallsComponent {
  }

  public class ServerWallsComponent : CommonWallsComponent, IServerMapEntityComponent {
    public void HandleInteractResult(int interactorId, IMapEntityResult result) {
    }

    public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder) {
    }
    
    public override void Initialize() {
      base.Initialize();
      // Replays the 1 to 2 transition for walls loaded with the toggle already set, so listeners
      // attached by then see it. base.Initialize runs first.
      if (OverridableData.LevelToggle)
        OnLevelSet?.Invoke(1, 2);
    }
  }
}
