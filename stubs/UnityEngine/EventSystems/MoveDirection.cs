// Stand-in for the game engine's UnityEngine API: navigation move directions.
namespace UnityEngine.EventSystems {
    public enum MoveDirection {
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3,
    }
}
