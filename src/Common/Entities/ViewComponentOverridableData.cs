namespace SongsOfConquest.Common.Entities {
  using System;
    
    // Future Developer take note:
    // if changing this class - either add a new field that doesn't require a load migration or update IMigration class - otherwise issues will occur while trying to join games that are newer (greater save version) than yours.
    [Serializable]
  public class ViewComponentOverridableData : IMapEntityComponentOverridableData {
    /// <summary>
    /// Serialized per entity, so changing this type or default affects saved games.
    /// </summary>
    public ViewComponent.ViewType Type = ViewComponent.ViewType.Default;
    
  }
}
