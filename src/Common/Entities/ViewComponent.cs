/*
 * Serves as the editable blueprint for an entity's view. It keeps prefabs, an editor sprite, the
 * culling mode, audio keys and special-effect choices as serialized fields. For each entity it
 * copies the non-prefab values into a new ViewComponentStaticData, and it names
 * ServerViewComponent and ClientViewComponent as the runtime types. GetPrefab picks the prefab for
 * a view type, and HasVariants checks whether the default prefab carries a variant controller.
 */
namespace SongsOfConquest.Common.Entities {
 // ==========================   Common   ==========================
  using System;
  using UnityEngine;
  using UnityEngine.Serialization;
  using SongsOfConquest.Client;
  
  public class ViewComponent : AbstractMapEntityComponentBlueprint {
    /// <summary>
    /// FormerlySerializedAs lets values saved under the old field names load into these fields.
    /// </summary>
    [FormerlySerializedAs("ViewPrefab")]
    [SerializeField]
    public GameObject _defaultPrefab;

    [FormerlySerializedAs("OptionalEditorPrefab")]
    [SerializeField]
    public GameObject _editorPrefab;

    [SerializeField]
    public Sprite _editorSprite;

    [SerializeField]
    private CullingType _cullingType;

    [Header("Audio")]
    public string AmbienceSoundKey;

    [FormerlySerializedAs("LevelSwitchSoundKey")]
    [Tooltip("Used to signal what level the building has (if any)")]
    public string LevelStateSoundKey;

    public bool SpecificUpgradeSound;

    [Tooltip("Specific sound used to upgrade this entity")]
    public string SpecificUpgradeSoundKey;

    public enum CullingType { 
      Default = 0,
      Disabled = 1,
    }

    public override IMapEntityComponentOverridableData
      CreateOverridableData() => new ViewComponentOverridableData();

    /// <summary>
    /// Static data is a snapshot of the inspector values taken at creation, while overridable data
    /// starts at ViewType.Default.
    /// </summary>
    public override IMapEntityComponentStaticData CreateStaticData() => new ViewComponentStaticData {
        AmbienceSoundKey = AmbienceSoundKey, LevelStateSoundKey = LevelStateSoundKey,
        HasSpecificUpgradeSound  = SpecificUpgradeSound,
        SpecificUpgradeSoundKey = SpecificUpgradeSoundKey,
        AdventureCreateEffect = AdventureCreateEffect, AdventureDestroyEffect = AdventureDestroyEffect,
        BattleCreateEffect    = BattleCreateEffect, BattleDestroyEffect = BattleDestroyEffect,
        CullingType    = _cullingType
    };

    public override Type ServerComponentType => typeof(ServerViewComponent);

    public override Type ClientComponentType => typeof(ClientViewComponent);

    public override int Priority => 0;

    /// <summary>
    /// Each value is a single bit, so values can be combined. GetPrefab matches Editor exactly, so
    /// a combined value such as Editor | Destroyed gets the default prefab.
    /// </summary>
    [Flags]
    public enum ViewType {
      Default = 0x1, 
      Editor = 0x2, 
      Destroyed = 0x4,
      Special = 0x8
    }

    /// <summary>
    /// Editor falls back to the default prefab when no editor prefab is set; every other type uses
    /// the default prefab.
    /// </summary>
    public GameObject GetPrefab(ViewType type) => type switch {
      ViewType.Editor => _editorPrefab == null ? _defaultPrefab : _editorPrefab,
      _ => _defaultPrefab
    };

    public bool HasVariants() {
      GameObject prefab = GetPrefab(ViewType.Default);
      if(prefab == null) return false;
      return prefab.GetComponentInChildren<IVariantController>() != null;
    }

  [Header("Adventure Special Effects")]
  public AdventureSpecialEffectType AdventureCreateEffect = AdventureSpecialEffectType.Game_TileBuildingCreate;
  public AdventureSpecialEffectType AdventureDestroyEffect = AdventureSpecialEffectType.Game_BuildingDemolition;

  [Header("Battle Special Effects")]
  public BattleSpecialEffectType BattleCreateEffect = BattleSpecialEffectType.Game_BuildingSpawned;
  public BattleSpecialEffectType BattleDestroyEffect = BattleSpecialEffectType.Game_DestroyBuilding2;

  }
}
