using System;

namespace SongsOfConquest.Client
{
    /// <summary>Debug control of the camera zoom: setting a zoom level or an automatic zoom change.</summary>
    public interface ICameraDebugController
    {
        Action<float> OnZoomSet { get; set; }
        Action<float> OnAutoZoomSet { get; set; }
    }
}
