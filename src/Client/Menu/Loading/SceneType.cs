/*
 * Names a scene by its scene-name string and gives instances value equality on that string, so
 * separately constructed instances with the same name match under ==, Equals and hashing. The
 * static fields are the known scenes, and IsMenuScene counts every scene except adventure, battle
 * and map editor as a menu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Client.Menu.Loading
{
    public class SceneType
    {
        /// <summary>
        /// Comparisons work by SceneName rather than by reference, so new SceneType("BattleScene")
        /// equals Battle.
        /// </summary>
        public static SceneType MainMenu = new SceneType("MainMenuStartScene");
        public static SceneType Adventure = new SceneType("AdventureScene");
        public static SceneType PostBattleOnly = new SceneType("PostBattleOnlyScene");
        
        public static SceneType Battle = new SceneType("BattleScene");
        public static SceneType LevelEditorContextScene = new SceneType("LevelEditorStartScene");

        public static SceneType MapEditor = new SceneType("MapEditorScene");
        public static SceneType CampaignMapSelect = new SceneType("CampaignMapSelectScene");
        public static SceneType Cutscene = new SceneType("CutsceneScene");

        // Shell Scenes
        public static SceneType BattleOnlyQuickPlayScene = new SceneType("BattleOnlyQuickPlayScene");
        public static SceneType BattleOnlyArmyCreatorScene = new SceneType("BattleOnlyArmyCreatorScene");
        
        // Mods
        public static SceneType Mods = new SceneType("ModsScene");

        public string SceneName { get; private set; }

        public SceneType(string sceneName)
        {
            SceneName = sceneName;
        } 

        public bool IsMenuScene()
        {
            // Any other name counts as a menu scene, including Cutscene, Mods and the shell
            // scenes.
            return SceneName != Adventure.SceneName && SceneName != Battle.SceneName && SceneName != MapEditor.SceneName;
        }
        
        public static bool operator ==(SceneType obj1, SceneType obj2)
        {
            // Both-null and same-instance cases return here first, and the null checks below keep
            // SceneName from being read on a null operand.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 is null)
            {
                return false;
            }

            if (obj2 is null)
            {
                return false;
            }

            return obj1.SceneName == obj2.SceneName;
        }
        
        public static bool operator !=(SceneType obj1, SceneType obj2)
        {
            return !(obj1 == obj2);
        }

        public bool Equals(SceneType other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return SceneName == other.SceneName;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact-type check makes a subclass instance unequal here even when its SceneName
            // matches, although == would report it equal.
            return obj.GetType() == GetType() && Equals((SceneType)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same string that equality compares, so equal scenes hash alike.
            return SceneName.GetHashCode();
        }
    }

}
