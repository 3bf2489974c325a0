// Stand-in for the game engine's UnityEngine API: lays children out in a column.
namespace UnityEngine.UI {
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {
    }
}
