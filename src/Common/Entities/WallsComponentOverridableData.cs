namespace SongsOfConquest.Common.Entities {
  using SongsOfConquest.Common.Map;
  using UnityEngine;

  // Future Developer take note:
  // if changing this class - either add a new field that doesn't require a load migration or update IMigration class - otherwise issues will occur while trying to join games that are newer (greater save version) than yours.
  [System.Serializable]
  public class WallsComponentOverridableData : AbstractMapEntityComponentOverridableData, ISerializationCallbackReceiver {
    [LevelEditor("LevelEditor/WallsComponentOverridableData/Prevent")]
    public bool PreventWallsConstruction;

    [LevelEditor("LevelEditor/WallsComponentOverridableData/Level")]
    [LevelEditorHideIf(nameof(PreventWallsConstruction), true)]
    public bool LevelToggle;

    public MapEntityLevelDefinition[] Upgrades;

    /// <summary>
    /// Kept only so older saves can be read; any value of 0 or more is turned into LevelToggle and
    /// reset to -1.
    /// </summary>
    [System.ObsoleteAttribute]
    public int Level = -1;

    /// <summary>
    /// Migration runs on both serialize and deserialize, so old data never gets written back out
    /// with Level set.
    /// </summary>
    public void OnBeforeSerialize() => TryMigrateData(false, out _);

    public void OnAfterDeserialize() => TryMigrateData(false, out _);

    /// <summary>
    /// Only the populate path logs and reports a change set, so editor serialization callbacks do
    /// not spam the log.
    /// </summary>
    public override void OnPopulated(out MapEntityFormatComponentFieldChangeSet[] changeSet) =>
      TryMigrateData(true, out changeSet);
    
    private void TryMigrateData(bool log, out MapEntityFormatComponentFieldChangeSet[] changeSet) {
      changeSet = System.Array.Empty<MapEntityFormatComponentFieldChangeSet>();
#pragma warning disable CS0612
      // A negative Level means there is nothing to migrate and the change set stays empty.
      if (Level < 0)
        return;
      // Old levels 0 and 1 mean no walls; 2 and above mean walls are built. For example, Level 3
      // gives LevelToggle true.
      LevelToggle = Level > 1;

      // Level is reset before the change set is built, so the change set records -1 as the new
      // value.
      Level = -1;
      changeSet = new[] { new MapEntityFormatComponentFieldChangeSet(nameof(Level), Level, false) };
      if (log)
        Debug.Log($"A wall component was converted into a new format. Please save your level to get rid of this message in the future");
#pragma warning restore CS0612
    }
  }
}
