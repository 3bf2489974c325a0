using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Passes the selection events of its game object (select, deselect, cancel) on to whoever
    /// listens, so a widget can follow the selection of an object it does not own.
    /// </summary>
    public class UISelectionProxy : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler
    {
        public event Action<UISelectionProxy, BaseEventData> OnSelect;
        public event Action<UISelectionProxy, BaseEventData> OnDeselect;
        public event Action<UISelectionProxy, BaseEventData> OnCancel;

        void ISelectHandler.OnSelect(BaseEventData eventData) => OnSelect?.Invoke(this, eventData);

        void IDeselectHandler.OnDeselect(BaseEventData eventData) => OnDeselect?.Invoke(this, eventData);

        void ICancelHandler.OnCancel(BaseEventData eventData) => OnCancel?.Invoke(this, eventData);
    }
}
