// Stand-in for the game engine's UnityEngine API: hooks around serialization.
namespace UnityEngine {
    public interface ISerializationCallbackReceiver {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
