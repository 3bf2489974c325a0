// Stand-in for the camera-rig library's CinemachineVirtualCamera (Cinemachine): holds its lens values (the library's
// default lens to begin with); a brain puts its camera where the live virtual camera is.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        internal static readonly List<CinemachineVirtualCamera> Enabled = new List<CinemachineVirtualCamera>();

        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f, NearClipPlane = 0.1f, FarClipPlane = 5000f };

        private void OnEnable()
        {
            Enabled.Add(this);
        }

        private void OnDisable()
        {
            Enabled.Remove(this);
        }
    }
}
