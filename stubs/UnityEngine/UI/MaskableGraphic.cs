// Stand-in for the game engine's UnityEngine API: a UI visual that masks can clip.
namespace UnityEngine.UI {
    public abstract class MaskableGraphic : Graphic {
    }
}
