using System;

namespace SongsOfConquest.Client.UI
{
    /// <summary>A UI element placed in the scene, that can be disposed of when no longer used.</summary>
    public interface IUITransform : ITransform, IDisposable
    {
    }
}
