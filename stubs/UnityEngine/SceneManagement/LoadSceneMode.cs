// Stand-in for the game engine's UnityEngine API: scene loading modes.
namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode {
        Single = 0,
        Additive = 1
    }

}
