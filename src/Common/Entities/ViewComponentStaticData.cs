/*
 * Holds the fixed per-blueprint view values: audio keys, create and destroy effects for adventure
 * and battle, and the culling mode. ViewComponent.CreateStaticData fills it and
 * CommonViewComponent reads it.
 */
namespace SongsOfConquest.Common.Entities {
  public class ViewComponentStaticData : IMapEntityComponentStaticData {
    // SoundKeys
    public string AmbienceSoundKey;
    public string LevelStateSoundKey;
    public bool HasSpecificUpgradeSound;
    public string SpecificUpgradeSoundKey;

    public AdventureSpecialEffectType AdventureCreateEffect;
    public AdventureSpecialEffectType AdventureDestroyEffect;

    public BattleSpecialEffectType BattleCreateEffect;
    public BattleSpecialEffectType BattleDestroyEffect;

    public ViewComponent.CullingType CullingType;
  }
}
