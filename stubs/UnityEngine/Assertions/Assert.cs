// Stand-in for the game engine's UnityEngine API: the assertions, whose namespace the project's usings name (none is called).
namespace UnityEngine.Assertions {
    public static class Assert {
    }
}
