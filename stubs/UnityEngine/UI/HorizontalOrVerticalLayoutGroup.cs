// Stand-in for the game engine's UnityEngine API: lays children out in a row or column.
namespace UnityEngine.UI {
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
    }
}
