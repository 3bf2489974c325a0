/*
 * Holds the per-entity view state of a map entity. The current ViewType can change at runtime and
 * lives in the overridable data. Sound keys, special effects and culling mode are read from static
 * data built by the ViewComponent blueprint. SetType changes the type and notifies OnTypeSet
 * subscribers. The client and server subclasses add no behaviour of their own, and the server one
 * does nothing with interact and trigger results.
 */
namespace SongsOfConquest.Common.Entities {
  using System;
  using Fennelia.Networking;
  
  public interface IViewComponent : IMapEntityComponent {
    ViewComponent.ViewType Type { get; }   
    ViewComponent.CullingType CullingType { get; }
    Action<ViewComponent.ViewType> OnTypeSet { get; set; }

    void SetType(ViewComponent.ViewType type);
    
    string AmbienceSoundKey        { get; }
    string AmbienceLevelStateKey    { get; }
    bool   HasSpecificUpgradeSound { get; }
    string SpecificUpgradeSoundKey { get; }
    
    AdventureSpecialEffectType AdventureCreateEffect { get; }
    AdventureSpecialEffectType AdventureDestroyEffect { get; }

    BattleSpecialEffectType BattleCreateEffect { get; }
    BattleSpecialEffectType BattleDestroyEffect { get; }

  }

  public abstract class CommonViewComponent : AbstractMapEntityComponent<ViewComponentOverridableData, ViewComponentStaticData, IViewComponent>, IViewComponent {
    public string AmbienceSoundKey        => StaticData.AmbienceSoundKey;
    public string AmbienceLevelStateKey    => StaticData.LevelStateSoundKey;
    public bool   HasSpecificUpgradeSound => StaticData.HasSpecificUpgradeSound;
    public string SpecificUpgradeSoundKey => StaticData.SpecificUpgradeSoundKey;

    public AdventureSpecialEffectType AdventureCreateEffect => StaticData.AdventureCreateEffect;
    public AdventureSpecialEffectType AdventureDestroyEffect => StaticData.AdventureDestroyEffect;

    public BattleSpecialEffectType BattleCreateEffect => StaticData.BattleCreateEffect;
    public BattleSpecialEffectType BattleDestroyEffect => StaticData.BattleDestroyEffect;

    public ViewComponent.ViewType Type => OverridableData.Type;

    public Action<ViewComponent.ViewType> OnTypeSet { get; set; }

    /// <summary>
    /// Returns early when the type is unchanged, so OnTypeSet fires only on a real change. The
    /// event fires after the new value is stored, so a listener that reads Type sees the new value.
    /// </summary>
    public void SetType(ViewComponent.ViewType type) {
      if (OverridableData.Type == type)
        return;
      OverridableData.Type = type;
      OnTypeSet?.Invoke(type);
    }

    public ViewComponent.CullingType CullingType => StaticData.CullingType;
  }

  public class ClientViewComponent : CommonViewComponent, IClientMapEntityComponent {
  }

  public class ServerViewComponent : CommonViewComponent, IServerMapEntityComponent {
    /// <summary>
    /// Interaction and trigger results are accepted and ignored.
    /// </summary>
    public void HandleInteractResult(int interactorId, IMapEntityResult result) { }
    public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder) { }
  }
}
