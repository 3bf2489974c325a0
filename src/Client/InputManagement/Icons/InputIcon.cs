using UnityEngine;

namespace SongsOfConquest.Client.InputManagement.Icons
{
    /// <summary>
    /// Shows which input acts on a widget: the action (and which of its bindings) and whether the
    /// icon is visible.
    /// </summary>
    public class InputIcon : MonoBehaviour
    {
        public ActionReference? Action { get; private set; }
        public int BindingIndex { get; private set; }
        public bool Visible { get; private set; } = true;

        public void SetInputAction(ActionReference? action, int bindingIndex)
        {
            Action = action;
            BindingIndex = bindingIndex;
        }

        public void SetVisible(bool visible)
        {
            Visible = visible;
        }
    }
}
