/*
 * Shows the target object only while the font manifest's size matches the configured size. It
 * hides the object for every other size and stops listening to manifest changes when destroyed.
 */
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Deactivate a gameobject depending on a certain font size
    /// </summary>
    public class ActivateForFontSize : MonoBehaviour, IFontManifestChangeHandler
    {
        [SerializeField, Tooltip("Only activate when the font size is of this size.")]
        private FontManifestSize _activateForFontSize = FontManifestSize.Medium;

        [SerializeField] private GameObject _gameObject;

        private void Start()
        {
            // Without an assigned target, the component toggles its own GameObject.
            if (_gameObject == null)
            {
                _gameObject = this.gameObject;
            }

            FontManifest.RegisterManifestChangeHandler(this, isStartup: true);
        }

        private void OnDestroy()
        {
            FontManifest.TryUnregisterManifestChangeHandler(this);
        }

        public void OnFontManifestChanged(IFontManifest newManifest)
        {
            // Activation is an exact equality check, so exactly one font size enables the target.
            _gameObject.SetActive(newManifest.GetSize() == _activateForFontSize);
        }
    }
}
