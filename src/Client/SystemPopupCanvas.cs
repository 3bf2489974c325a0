/*
 * Starts hidden on Awake and is shown or hidden by activating its game object.
 */
using UnityEngine;

namespace SongsOfConquest.Client
{
  public class SystemPopupCanvas : MonoBehaviour, ISystemPopupCanvas
  {
    private void Awake() => Hide();

    // Interface
    public void Show() => gameObject.SetActive(true);

    public void Hide() => gameObject.SetActive(false);
  }
}
