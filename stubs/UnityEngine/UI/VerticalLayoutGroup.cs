// Stand-in for the game engine's UnityEngine API: lays children out in a column.
namespace UnityEngine.UI {
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {
        public override void CalculateLayoutInputHorizontal() => CalcAlongAxis(0, true);

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);

        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);

        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }
}
