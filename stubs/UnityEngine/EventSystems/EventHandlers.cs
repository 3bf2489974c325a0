// Stand-in for the game engine's UnityEngine API: UI event receiver interfaces.
namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler {
    }

    /// <summary>
    /// Unlike Unity, the pointer, submit and move handler interfaces here declare no methods.
    /// </summary>
    public interface IPointerEnterHandler : IEventSystemHandler {
    }

    public interface IPointerExitHandler : IEventSystemHandler {
    }

    public interface IPointerDownHandler : IEventSystemHandler {
    }

    public interface IPointerUpHandler : IEventSystemHandler {
    }

    public interface IPointerClickHandler : IEventSystemHandler {
    }

    public interface ISelectHandler : IEventSystemHandler {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler {
    }

    public interface ICancelHandler : IEventSystemHandler {
        void OnCancel(BaseEventData eventData);
    }

    public interface IMoveHandler : IEventSystemHandler {
    }
}
