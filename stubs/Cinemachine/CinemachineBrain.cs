// Stand-in for the camera-rig library's CinemachineBrain (Cinemachine): after each frame's updates its camera takes the
// place, rotation and lens of the live virtual camera (the one enabled last).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        private void LateUpdate()
        {
            if (CinemachineVirtualCamera.Enabled.Count == 0)
            {
                return;
            }
            var live = CinemachineVirtualCamera.Enabled[CinemachineVirtualCamera.Enabled.Count - 1];
            transform.position = live.transform.position;
            transform.rotation = live.transform.rotation;
            var camera = GetComponent<Camera>();
            camera.fieldOfView = live.m_Lens.FieldOfView;
            camera.nearClipPlane = live.m_Lens.NearClipPlane;
            camera.farClipPlane = live.m_Lens.FarClipPlane;
        }
    }
}
