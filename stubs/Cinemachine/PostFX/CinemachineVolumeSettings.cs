// Stand-in for the camera-rig library's CinemachineVolumeSettings (Cinemachine.PostFX): a post-processing volume toggle, draws nothing.
using UnityEngine;

namespace Cinemachine.PostFX
{
    public class CinemachineVolumeSettings : MonoBehaviour
    {
    }
}
