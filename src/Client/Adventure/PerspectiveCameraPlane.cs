namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Index of each plane in the array GeometryUtility.CalculateFrustumPlanes fills, in its order.
    /// </summary>
    public enum PerspectiveCameraPlane
    {
        Left = 0,
        Right = 1,
        Bottom = 2,
        Top = 3,
    }
}
