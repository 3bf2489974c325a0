using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Icons;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Details;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// The base of the UI widgets: a transform that can be shown and hidden, focused and
    /// disposed of, with a tooltip, details and an optional input icon.
    /// </summary>
    public class UITransform : UnityTransform, IUITransform
    {
        [SerializeField] private InputIcon _inputIcon;

        private TooltipDescription _tooltip;

        /// <summary>The icon of the input that acts on this widget; null when it has none.</summary>
        protected InputIcon InputIcon => _inputIcon;

        /// <summary>The tooltip shown on hover; an empty one until set.</summary>
        public virtual TooltipDescription Tooltip
        {
            get => _tooltip ??= new TooltipDescription(string.Empty);
            set => _tooltip = value;
        }

        /// <summary>The details shown in the tooltip panel; null when none.</summary>
        public IDetails Details { get; private set; }

        public void SetDetails(IDetails details)
        {
            Details = details;
        }

        /// <summary>Shows the icon of the given input on this widget, adding the icon if missing.</summary>
        public void SetInputIcon(ActionReference action)
        {
            if (_inputIcon == null)
            {
                _inputIcon = gameObject.AddComponent<InputIcon>();
            }
            _inputIcon.SetInputAction(action, 0);
        }

        public void FocusOn()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(gameObject);
            }
        }

        /// <summary>Moves this widget after its siblings (drawn last, listed last).</summary>
        public void MakeLastSibling()
        {
            transform.SetAsLastSibling();
        }

        /// <summary>Releases what the widget holds; widgets clear their callbacks here.</summary>
        public virtual void Dispose()
        {
            _tooltip = null;
            Details = null;
        }
    }
}
