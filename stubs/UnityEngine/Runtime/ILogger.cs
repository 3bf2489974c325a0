// Stand-in for the game engine's UnityEngine API: logger interface (only named by an alias in the project).
namespace UnityEngine {
    public interface ILogger {
    }
}
