/*
 * Shows the marker at a world position, turned 45 degrees about the vertical axis each time, and
 * hides it by deactivating its GameObject.
 */
using SongsOfConquest.Client.View;
using UnityEngine;

namespace _6_GameLogicLayer.Battle.Client.PathRenderer
{
    public class PathClickMarker : MonoBehaviour
    {
        public void ShowAt(Vector3 targetPosition)
        {
            gameObject.SetActive(true);
            transform.position = targetPosition;
            transform.rotation = Quaternion.Euler(0f, 45f, 0f);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
