/*
 * Marks a map entity as guarded by a battle, with defenders and battle settings configured in the
 * editor. The blueprint copies its serialized settings into each entity's overridable data, and
 * the static data carries nothing. GuardedType decides which editor fields apply. Random uses a
 * faction reference, a troop tier and a gold value, and Specified uses nine explicit troop slots.
 * Disabled hides the battle settings, and its data serializes as an empty JSON object.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class IsGuardedComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// The JsonUtility round-trip gives each entity its own copy of _data, so editing one
        /// entity's data leaves the blueprint and other entities untouched. ToJson is called
        /// directly rather than GetJson, so a Disabled setup still copies every field.
        /// </summary>
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return UnityEngine.JsonUtility.FromJson<IsGuardedComponentOverridableData>(UnityEngine.JsonUtility.ToJson(_data));
        }

        /// <summary>
        /// Carries no data; each call returns a fresh empty instance.
        /// </summary>
        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new IsGuardedComponentStaticData();
        }

        public override Type ServerComponentType => typeof(ServerIsGuardedComponent);
        public override Type ClientComponentType => typeof(ClientIsGuardedComponent);
        public override Type AIComponentType => typeof(AIIsGuardedComponent);

        public override int Priority
        {
            get
            {
                // We need piles and units to move to the tile before trying to interact
                return -1;
            }
        }
        
        /// <summary>
        /// Template for every entity's guard data; entities receive only copies of it made by
        /// CreateOverridableData.
        /// </summary>
        [UnityEngine.SerializeField]
        private IsGuardedComponentOverridableData _data = new IsGuardedComponentOverridableData();
    }


    [Serializable]
    public class IsGuardedComponentOverridableData : AbstractCustomJsonOverridableData
    {
        /// <summary>
        /// Drives the LevelEditorShowIf and LevelEditorHideIf attributes on the fields below, and
        /// the early return in GetJson.
        /// </summary>
        [LevelEditor(contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        public IsGuardedType GuardedType;
        [LevelEditorHideIf(nameof(GuardedType), IsGuardedType.Disabled)]
            [LevelEditor("LevelEditor/Hostile/Surrounding", true, contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        public BattleSurroundingReference Surrounding;
        [LevelEditorHideIf(nameof(GuardedType), IsGuardedType.Disabled)]
        [LevelEditor("LevelEditor/BattleMapName", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        public string BattleMapName = "";
        
        /// <summary>
        /// Hidden when Disabled, like Surrounding and BattleMapName. Unlike the Random-only fields,
        /// it is shown for both Random and Specified.
        /// </summary>
        [LevelEditorHideIf(nameof(GuardedType), IsGuardedType.Disabled)]
        [LevelEditor("LevelEditor/IsGuardedComponentOverridableData/Faction", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        public FactionTypes DefendingFaction = FactionTypes.Sylvannia;
        /// <summary>
        /// A Disabled guard serializes as {}, so none of the battle or troop fields are written;
        /// any other type writes the whole object through JsonUtility.
        /// </summary>
        public override string GetJson()
        {
            if (GuardedType == IsGuardedType.Disabled)
            {
                return "{}";
            }
            
            return UnityEngine.JsonUtility.ToJson(this);
        }
        /// <summary>
        /// Shown only for Random, together with Tier and GoldValue.
        /// </summary>
        [LevelEditorShowIf("GuardedType", IsGuardedType.Random)]
        [LevelEditor(contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public FactionReference Faction = new FactionReference(){FactionIndex = 1};
        
        [LevelEditorShowIf("GuardedType", IsGuardedType.Random)]
        [LevelEditor(contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        public TroopTier Tier = TroopTier.Medium;
        
        [LevelEditorShowIf("GuardedType", IsGuardedType.Random)]
        [LevelEditor(contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        public int GoldValue = 5000;
        
        
        /// <summary>
        /// Troop1 is the only slot given an explicit starting value; Troop2 to Troop9 start at
        /// their type's default.
        /// </summary>
        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("1", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop1 = new TroopReference(1, 0, 10, TroopUpgradeType.Vanilla);

        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("2", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop2;
        
        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("3", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop3;
        
        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("4", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop4;
        
        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("5", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop5;
        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("6", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop6;
        
        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("7", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop7;
        
        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("8", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop8;
        
        [LevelEditorShowIf("GuardedType", IsGuardedType.Specified)]
        [LevelEditor("9", contentProfile: ContentProfileType.EmbarkMap|ContentProfileType.StartingMap|ContentProfileType.QuestEditor)]
        [FactionReference(ShowNeutral = true, ShowRandom = false)]
        public TroopReference Troop9;
    }

    public class IsGuardedComponentStaticData : IMapEntityComponentStaticData
    {
        
    }
}
