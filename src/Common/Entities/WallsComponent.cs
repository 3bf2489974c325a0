/*
 * Defines the walls blueprint: an inspector list of upgrade definitions, copied to an array in
 * each new overridable data, plus the server and client component types.
 */
namespace SongsOfConquest.Common.Entities {
  using System.Collections.Generic;
  using System.Linq;

  public class WallsComponent : AbstractMapEntityComponentBlueprint {
    public List<MapEntityLevelDefinition> Upgrades = new ();

    /// <summary>
    /// Level starts at -1, so the legacy migration leaves new data untouched.
    /// </summary>
    public override IMapEntityComponentOverridableData CreateOverridableData() => new WallsComponentOverridableData {
      Upgrades = Upgrades.ToArray(), 
      Level = -1, 
      LevelToggle = false, 
      PreventWallsConstruction = false
    };

    public override System.Type ServerComponentType => typeof(ServerWallsComponent);

    public override System.Type ClientComponentType => typeof(ClientWallsComponent);

    public override int Priority => 0;
  }

}
