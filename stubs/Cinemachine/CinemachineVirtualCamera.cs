// Stand-in for the camera-rig library's CinemachineVirtualCamera (Cinemachine): holds its lens values, drives nothing.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens;
    }
}
