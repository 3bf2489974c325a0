// Stand-in for the game engine's UnityEngine API: UI layout interfaces.
namespace UnityEngine.UI {
    public interface ILayoutElement {
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController {
    }

    public interface ILayoutGroup : ILayoutController {
    }

    public interface ILayoutSelfController : ILayoutController {
    }

    public interface ILayoutIgnorer {
    }
}
