using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Sets the active state of a game object based on the status of the magic gate and the enum the user selected
    /// </summary>
    public class MagicGateVisibilityNode : MonoBehaviour
    {
        /// <summary>
        /// Chosen in the inspector; the object shows only while the gate's status equals this
        /// value.
        /// </summary>
        [SerializeField]
        private MagicGateStatus ShowIfStatusIs;

        public void SetStatus(MagicGateStatus status)
        {
            // Any other status hides the object, so one node per visual state is needed to show
            // both open and closed looks.
            gameObject.SetActive(status == ShowIfStatusIs);
        }
    }
}
