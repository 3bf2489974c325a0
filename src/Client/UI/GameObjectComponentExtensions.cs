using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>Component helpers for game objects.</summary>
    public static class GameObjectComponentExtensions
    {
        /// <summary>The object's component of the type, added first when it has none.</summary>
        public static T AddComponentIfMissing<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}
